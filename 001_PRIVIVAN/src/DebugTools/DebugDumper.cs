using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;

namespace DebugTools
{
    /// <summary>
    /// Marks a class and supplies properties to control the dumper's output
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DumpClassAttribute : Attribute
    {
        public DumpClassAttribute()
        {
            IsEnumerable = false;
            ForceUseToString = false;
        }

        /// <summary>
        /// This class may be enumerated by the DebugDumper
        /// </summary>
        public Boolean IsEnumerable { get; set; }

        /// <summary>
        /// Dumped a public member that is any assignable type with ToString()
        /// overriden. This is allowed, but it's better to supply this debug
        /// attribute to the specific member.
        /// </summary>
        public Boolean ForceUseToString { get; set; }
    }

    /// <summary>
    /// Attribute to mark members for dumping.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DumpMemberAttribute : Attribute
    {
        public DumpMemberAttribute()
        {
            IsVisible = true;
            MemberName = null;
            IsEnumerable = false;
            ForceUseToString = false;
            EscapeString = false;
        }

        /// <summary>
        /// Is shown
        /// </summary>
        public Boolean IsVisible
        {
            get;
            set;
        }

        /// <summary>
        /// Mask the member's name. This is useful if your class members have
        /// a non-descriptive name, but you'd like them to be displayed
        /// properly.
        /// </summary>
        public String MemberName
        {
            get;
            set;
        }

        /// <summary>
        /// This member is a collection or array object and should be
        /// enumerated.
	     /// NOTE: Under Mono, reflection does not distinguish between fields
	     /// and properties. Be careful about mixing IsEnumerable and
	     /// ForceUseToString.
        /// </summary>
        public Boolean IsEnumerable
        {
            get;
            set;
        }
        /// <summary>
        /// The member should be dumped but its ToString() override is
        /// used instead. This is good for objects that are easy to
        /// interpret this way.
	     /// NOTE: Under Mono, reflection does not distinguish between fields
	     /// and properties. Be careful about mixing IsEnumerable and
	     /// ForceUseToString.
        /// </summary>
        public Boolean ForceUseToString
        {
            get;
            set;
        }

        /// <summary>
	     /// If and only if the printed value escape wihtespace and other control characters
        /// </summary>
        public Boolean EscapeString
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Recursively descend into object members tagged with
    /// DebugDumpAttributes.
    /// </summary>
    public class DebugDumper
    {

        /// Maintain a recursion count to truncate deep recursion.
        /// Making the recursion depth a function of the enumeration is
        /// superior to allowing the StackOverflow exception to happen.
        /// By using this we can peer into large objects without crashing.
        private static int RecursionCount = 0;

        /// <summary>
        /// Get the DbgDumpClass attribute from a class
        /// </summary>
        /// <param name="cls">Class to extract attribute</param>
        static DumpClassAttribute GetDebugDumpClassAttribute(Type cls)
        {
            var att = cls.GetCustomAttributes(typeof(DumpClassAttribute), true);
            foreach (var attr in att)
            {
                if (attr is DumpClassAttribute)
                {
                    return (DumpClassAttribute)attr;
                }
            }
            return null;
        }

        /// <summary>
        /// Get the DbgDump attribute from a member.
        /// </summary>
        /// <param name="member">Object to inspect for DbgDumpAttribute</param>
        static DumpMemberAttribute GetDebugDumpAttribute(MemberInfo member)
        {
            var att = member.GetCustomAttributes(typeof(DumpMemberAttribute), true);
            foreach (var attr in att)
            {
                if (attr is DumpMemberAttribute)
                {
                    return (DumpMemberAttribute)attr;
                }
            }

            return null;
        }

        /// <summary>
        /// Enumerates members of a class tagged with DbgDump attributes
        /// </summary>
        /// <param name="o">Any object to descend into</param>
        /// <param name="baseName">A object name to build upon recursion</param>
        private static Dictionary<string, string> Enumerate(object o, string baseName)
        {
            // The counter is static, so it is shared by every dump running at once. An exception
            // escaping Enumerate skips the decrement, which is why DumpList resets it.
            RecursionCount++;
            if (RecursionCount > 5)
            {
                // Past depth 5 this signals a debugger and descends no further, so cyclic links
                // end here.
                Debugger.Break();
                RecursionCount--;
                return new Dictionary<string, string>();
            }

            var members = new Dictionary<string, string>();

            // Check if the base object is a DbgDump object.
            var oAttribute = GetDebugDumpClassAttribute(o.GetType());
            // Lists, dictionaries and arrays are enumerated even without a DumpClassAttribute.
            // IsEnumerable takes precedence over ForceUseToString.
            var isForcedEnumerable = CheckForcedEnumerable(o.GetType());
            if (isForcedEnumerable || oAttribute != null && oAttribute.IsEnumerable)
            {
                ProcessEnumerable(members, o, baseName);
            }
            else if (oAttribute != null && oAttribute.ForceUseToString)
            {
                members.Add(baseName, o.ToString());
            }
            else
            {
                // Non-public members are reflected too; visibility is then decided per member.
                var flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
                var fi = o.GetType().GetFields(flags);
                var pi = o.GetType().GetProperties(flags);

                // Process object members.
                ProcessFields(o, baseName, members, fi);
                ProcessProperties(o, baseName, members, pi);

            }

            RecursionCount--;

            return members;

        }

        private static bool CheckForcedEnumerable(Type type)
        {
            // A prefix match on FullName also covers the generic forms such as "List`1[...]" and
            // the nested Dictionary collections.
            if (type.FullName.StartsWith("System.Collections.Generic.List"))
                return true;
            if (type.FullName.StartsWith("System.Collections.Generic.Dictionary"))
                return true;
            if (type.IsArray)
                return true;
            return false;
        }

        /// <summary>
        /// Enumerates the properties of the object
        /// </summary>
        /// <param name="o">Object to inspect</param>
        /// <param name="baseName">The base name to use when enumerating members</param>
        /// <param name="members">Accumulate an </param>
        /// <param name="pi">Properties of the object</param>
        private static void ProcessProperties(object o, string baseName, Dictionary<string, string> members, PropertyInfo[] pi)
        {
            var rowMask = o as IDebugDumpMask;
            DumpMemberAttribute attribute;
            bool publicMask;
            int indexerParameterCount;
            foreach (var p in pi)
            {
                // A property without an attribute is visible whatever its access level.
                attribute = GetDebugDumpAttribute(p) ?? new DumpMemberAttribute()
                {
                    MemberName = p.Name,
                    IsVisible = true
                };

                // When the object implements IDebugDumpMask, a member is dumped only if GetMask
                // returns true for its name.
                publicMask = rowMask == null || rowMask.GetMask(p.Name);
                if (attribute.IsVisible && publicMask)
                {
                    // Indexed properties are also returned as public,
                    // however indexed properties expect at least one
                    // parameter be passed to GetValue
                    // Therefore we can check for this and bail if the
                    // property is indexed.
                    indexerParameterCount = p.GetIndexParameters().Count();
                    // An indexer needs arguments for GetValue, so it is skipped unless marked
                    // IsEnumerable; then the object it indexes is enumerated.
                    if (indexerParameterCount == 0 || attribute != null && attribute.IsEnumerable)
                    {
                        try
                        {
                            // A getter that throws is omitted silently.
                            ProcessMember(members, attribute, p.Name, indexerParameterCount == 0 ? p.GetValue(o, null) : o, baseName);
                        }
                        catch (TargetInvocationException)
                        {
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Process all public fields of an object and send the member class,
        /// value, and accumulated name up the hierarchy.
        /// </summary>
        /// <param name="o">Object to enumerate fields from</param>
        /// <param name="baseName">Accumulated class/inner class names (concatenated)</param>
        /// <param name="members">Keeps track of member names and values</param>
        /// <param name="fi">Array of public fields on the class</param>
        private static void ProcessFields(object o, string baseName, Dictionary<string, string> members, FieldInfo[] fi)
        {
            var rowMask = o as IDebugDumpMask;
            DumpMemberAttribute attribute;
            bool publicMask;
            //
            // Process object members.
            foreach (var f in fi)
            {
                //
                // Process objects tagged with DbgDump
                attribute = GetDebugDumpAttribute(f) ?? new DumpMemberAttribute()
                {
                    MemberName = f.Name,
                    IsVisible = f.IsPublic
                };

                publicMask = rowMask == null || rowMask.GetMask(f.Name);

                // A field without an attribute is shown only if it is public, unlike properties.
                if (attribute.IsVisible && publicMask)
                {
                    try
                    {
                        ProcessMember(members, attribute, f.Name, (f.GetValue(o)), baseName);
                    }
                    catch (TargetInvocationException)
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Adds sub members to the current collection
        /// </summary>
        /// <param name="members">Master members collection to update</param>
        /// <param name="subMembers">submembers to add to master list</param>
        private static void ConcatSubMembers(Dictionary<string, string> members, Dictionary<string, string> subMembers)
        {
            foreach (var kvp in subMembers)
            {
                // Dictionary.Add throws on a duplicate path, which aborts the whole dump.
                members.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Process&Dispatch a member on an object by it's type
        /// </summary>
        private static void ProcessMember(Dictionary<string, string> members, DumpMemberAttribute attribute, string memberName, object value, string baseName)
        {
            // Paths nest as "base : member : [0]", so each level's name stays distinct.
            var path = String.Format("{0} : {1}", baseName, attribute.MemberName ?? memberName);

            if (value == null)
            {
                // A null value is still listed, so the member appears as present.
                members.Add(path, "<null>");
                return;
            }

            var valType = value.GetType();

            //
            // This member is a collection or array object and should be enumerated.
            if (valType.IsArray || attribute.IsEnumerable)
            {
                // An array is enumerated even without IsEnumerable.
                ProcessEnumerable(members, value, path);
            }

            //
            // This path is actually a user value (not an inner class)
            // We can't use value.GetType().IsValueType because String and
            // such are not really value types.
            // 
            // In that case we'll use .ToString() to display the inner value.
            //
            else if (valType.IsValueType ||
                     valType == typeof(String) ||
                     attribute.ForceUseToString)
            {
                // Structs are printed via ToString rather than descended into. EscapeString
                // applies only in this branch.
                members.Add(path, attribute.EscapeString ? EscapeString(value.ToString()) : value.ToString());
            }

            //
            // Test for reference (non-value) types which can be reflected on
            // for DbgDump attributes.
            //
            else if (valType.IsClass)
            {
                // Recursion continues with the extended path as the new base name.
                var subMembers = Enumerate(value, path);
                ConcatSubMembers(members, subMembers);
            }

            //
            // Interface types, just write out the type name.
            else if (valType.IsInterface)
            {
                members.Add(path, valType.ToString());
            }
        }

        /// <summary>
        /// Process an Enumerable object.  Addes the values in the enumerable
        /// to the member list.
        /// </summary>
        /// <param name="members">List to put values</param>
        /// <param name="value">Enumerable to process</param>
        private static void ProcessEnumerable(Dictionary<string, string> members, object value, string name)
        {
            var iter = value as System.Collections.IEnumerable;
            var idx = 0;

            foreach (var o in iter.Cast<object>())
            {
                // Elements are named by position in enumeration order. A dictionary yields
                // KeyValuePair structs, which print through ToString.
                var fauxName = String.Format("[{0}]", idx);
                // Each element gets a fresh attribute, so the parent member's EscapeString and
                // ForceUseToString do not carry over to elements.
                var attribute = new DumpMemberAttribute()
                {
                    IsVisible = true,
                    MemberName = fauxName
                };

                ProcessMember(members, attribute, fauxName, o, name);
                idx++;
            }
        }
        /// <summary>
        /// Dumps members of an object
        /// </summary>
        /// <param name="o">The object to supply DbgDumpAttribute</param>
        /// <param name="baseName">The inner-most class name, the base</param>
        public static List<string> DumpList(Object o, string baseName)
        {
            // Resets depth for each top-level dump.
            RecursionCount = 0;
            var mbrs = Enumerate(o, baseName);

            // DefaultIfEmpty keeps Max from throwing when nothing was dumped.
            var maxLength = mbrs.Keys.Select(x => x.Length).DefaultIfEmpty(0).Max();
            // Keys are padded to the longest length plus one, so every "=" lines up. For keys of
            // length 10 and 14, both are padded to 15.
            return mbrs.Select(x => String.Format("{0} = {1}", x.Key.PadRight(maxLength + 1), x.Value)).ToList();
        }

        /// <summary>
        /// Dumps members of an object
        /// </summary>
        /// <param name="o">The object to supply DbgDumpAttribute</param>
        /// <param name="baseName">The inner-most class name, the base</param>
        public static String Dump(Object o, string baseName)
        {
            var strList = DumpList(o, baseName);
            var outp = "";
            for (var i = 0; i < strList.Count; i++)
            {
                // Every line, including the last, ends with "\n". An empty dump returns "".
                outp += strList[i] + "\n";
            }
            return outp;
        }

        #region Tools

        public static String EscapeString(string input)
        {
            var literal = new StringBuilder();

            // special and replace are index-aligned: "\n" becomes "\\n". Both strings must change
            // together.
            const string special = "\r\n\t\0\\";
            const string replace = "rnt0\\";

            int i;
            foreach (var c in input)
            {
                // Other control characters become \x plus four hex digits: 0x1B gives "\x001b".
                i = special.IndexOf(c);
                if (i >= 0)
                    literal.Append(@"\" + replace[i]);
                else if (Char.IsControl(c))
                    literal.AppendFormat(@"\x{0:x4}", (int)c);
                else
                    literal.Append(c);
            }
            return literal.ToString();
        }

        #endregion

    }
}
