namespace Tellera.Manager.Service.Models
{
    /// <summary>
    /// OctopusItems.FieldType values named in code; 8 is the grid.
    /// </summary>
    public enum FormItemType
    {
        MasterDetail = 8
    }
}
