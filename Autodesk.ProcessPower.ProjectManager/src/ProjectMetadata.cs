namespace Autodesk.ProcessPower.ProjectManager
{
    /// <summary>
    /// One part of the drawing file-name format: a row of the FileNameFormat table.
    /// </summary>
    public class FileNameFormat
    {
        public string Name { get; set; }
        public string Type { get; set; }
        public int Length { get; set; }
        public string Delimiter { get; set; }
        public string NameType { get; set; }
    }

    /// <summary>
    /// A row of the project categories table.
    /// </summary>
    public class ProjectCategory
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A project property: a column of the project table, in its category.
    /// </summary>
    public class ProjectProperty
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string CategoryName { get; set; }
    }

    /// <summary>
    /// A row of the drawing categories table.
    /// </summary>
    public class DrawingCategory
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// A drawing property: a column of the drawings table, in its category.
    /// </summary>
    public class DrawingProperty
    {
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string CategoryName { get; set; }
    }
}
