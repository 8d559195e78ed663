// Stand-in for the engine's UnityEngine.Scripting: the Preserve marker that keeps code from being stripped (nothing is
// stripped here).
using System;

namespace UnityEngine.Scripting
{
    [AttributeUsage(AttributeTargets.All, Inherited = false)]
    public sealed class PreserveAttribute : Attribute { }
}
