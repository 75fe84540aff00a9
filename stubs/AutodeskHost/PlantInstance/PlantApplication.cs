// Stand-in for the CAD host's API: the plant session (Autodesk.ProcessPower.PlantInstance). Compiled into the project manager (it needs PlantProject):
// the host (a test or the example) sets CurrentProject after loading a plant project.
namespace Autodesk.ProcessPower.PlantInstance
{
    public static class PlantApplication
    {
        public static ProjectManager.PlantProject CurrentProject { get; set; }

        /// <summary>The current project's part of that name, null when none.</summary>
        public static ProjectManager.Project ProjectPart(string name) => CurrentProject?.ProjectPart(name);
    }
}
