// Stand-in for Rewired's Rewired.ActionIdPropertyAttribute (the input library is not available here): marks an int
// field as an action id chosen from a class of action id constants (an inspector aid; nothing reads it here).
using System;
using UnityEngine;

namespace Rewired
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public sealed class ActionIdPropertyAttribute : PropertyAttribute
    {
        public ActionIdPropertyAttribute(Type type) { }
    }
}
