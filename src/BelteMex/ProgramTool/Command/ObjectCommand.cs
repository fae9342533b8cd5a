using UnityEngine;
using BelteMex.PropertyDrawerLib;

namespace BelteMex.ProgramTool.Command
{
    /// <summary>
    /// Runs the method calls set on it in the scene.
    /// </summary>
    public class ObjectCommand : MonoBehaviour, ICommandProgram
    {
        public MethodCommand[] Commands;

        public void Invoke()
        {
            for (int i = 0; i < Commands.Length; i++)
            {
                Commands[i].Invoke();
            }
        }
    }
}
