/// <summary>
/// Which application signs in; requests that leave it out are client requests, checked against
/// OCTOPOD_CLIENT_USERS.
/// </summary>
public enum LoginType
{
    Client,
    Manager,
    ClientMobil,
    EmailConfirmation
}
