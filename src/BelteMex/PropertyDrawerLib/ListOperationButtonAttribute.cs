/*
 * Field attribute that records, by name, the methods an inspector drawer uses to get an array
 * property and modify its elements, plus an optional group type, a check method and an empty
 * height.
 */
using System;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ListOperationButtonAttribute : PropertyAttribute
    {
        public readonly string GetArrayPropertyMethod;
        public readonly string ModifyElementMethod;
        public Type InsertGroupType;
        public string CheckGroupMethod;
        public float EmptyHeight = -2;
        /// <summary>
        /// Without a modify method, the name is set to an empty string rather than null.
        /// </summary>
        public ListOperationButtonAttribute(string getArrayPropertyMethod)
        {
            this.GetArrayPropertyMethod = getArrayPropertyMethod;
            this.ModifyElementMethod = string.Empty;
        }

        public ListOperationButtonAttribute(string getArrayPropertyMethod, string modifyElementMethod)
        {
            this.GetArrayPropertyMethod = getArrayPropertyMethod;
            this.ModifyElementMethod = modifyElementMethod;
        }



    }
}
