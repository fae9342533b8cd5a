/*
 * Field attribute that names a method for an inspector button and chooses its sizing: either a
 * fixed width, or a left offset and width given as percentages when UsePrecent is set.
 */
using System;
using UnityEngine;

namespace BelteMex.PropertyDrawerLib
{
    [AttributeUsage(AttributeTargets.Field)]
    public class InspectorButtonAttribute : PropertyAttribute
    {
        /// <summary>
        /// Static and writable, and read when each attribute is created, so changing it affects
        /// only attributes constructed afterwards.
        /// </summary>
        public static float kDefaultButtonWidth = 80;
        
        public readonly string MethodName;
        public string ButtonName;
        private float _buttonWidth = kDefaultButtonWidth;
        public float ButtonWidth
        {
            get { return _buttonWidth; }
            set { _buttonWidth = value; }
        }

        public bool UsePrecent
        {
            get;private set;
        }


        public float LeftPrecent
        {
            get; private set;
        }

        public float Precent
        {
            get; private set;
        }


        public InspectorButtonAttribute(string MethodName)
        {
            this.MethodName = MethodName;
            this.UsePrecent = false;
        }

        public InspectorButtonAttribute(string MethodName, float buttonWidth)
        {
            this.MethodName = MethodName;
            this._buttonWidth = buttonWidth;
            this.UsePrecent = false;
        }

        

        /// <summary>
        /// Percent layout. ButtonWidth stays at kDefaultButtonWidth.
        /// </summary>
        public InspectorButtonAttribute(string MethodName, float leftPercent, float percent)
        {
            this.MethodName = MethodName;
            UsePrecent = true;
            this.LeftPrecent = leftPercent;
            this.Precent = percent;
        }
    }
}
