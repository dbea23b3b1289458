using System.Reflection;

namespace DebugTools
{
    /// <summary>
    /// Support for AutoDump system. Intention is to provide an interface instead of an enum for masking, so it can be customizable / implemented at another class
    /// </summary>
    public interface IDebugDumpMask
    {
        /// <summary>
        /// Usage: In object to return: if (!myBox.GetMask(string.Format("{0}_{1}",
        ///MethodInfo.GetCurrentMethod().DeclaringType.Name, MethodInfo.GetCurrentMethod().Name)))
        /// { return; }
        /// In Filter: return types and name in it
        /// </summary>
        bool GetMask(string MemberName);
    }
}
