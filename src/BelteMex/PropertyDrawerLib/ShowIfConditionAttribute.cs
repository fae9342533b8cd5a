/*
 * Unity property attribute holding a single string, stored unchanged as ConditionName.
 */
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    public class ShowIfConditionAttribute : PropertyAttribute
    {
        public string ConditionName;

        public ShowIfConditionAttribute(string conditionName)
        {
            ConditionName = conditionName;
        }
    }
}
