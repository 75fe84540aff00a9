namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// An auto-numbered drawing property: a row of the autogen table (Id = row id, 0 when it comes
    /// from the project XML) or a DrawingAutogenItem of the project XML.
    /// </summary>
    public class AutogenProperty
    {
        public int Id { get; set; }
        public string Key { get; set; }
        public string Description { get; set; }
        public string DisplayName { get; set; }
        public int LastUsed { get; set; }
        public int Increment { get; set; } = 1;
    }
}
