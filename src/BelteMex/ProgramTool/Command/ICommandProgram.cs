namespace BelteMex.ProgramTool.Command
{
    /// <summary>
    /// The program (a component in the scene) that command nodes belong to.
    /// </summary>
    public interface ICommandProgram
    {
    }
}
