/*
 * Declares an empty class with no members, state or behavior.
 */
namespace TELLERA.Repository.Classes
{
    public class RepositoryTools
    {
    }
}
