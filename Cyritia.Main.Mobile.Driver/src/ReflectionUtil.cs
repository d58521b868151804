/*
 * Resolves a value from an object graph by a text path such as "orders[0].name". SplitString cuts
 * off any comparison operator and its right side, then splits the rest on dots that are outside
 * square brackets. GetObjectData walks the segments, and each GetObject result becomes the object
 * for the next segment. GetObject reads a public property or field by name through two concurrent
 * reflection caches, and passes segments with a bracketed index to GetIndexValue. A null at any
 * step ends the walk with null.
 */
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections;
using System.Reflection;

namespace Cyritia.Main.Mobile.Driver
{
    public class ReflectionUtil
    {
        /// <summary>
        /// Returns the member segments of a path. Example: "orders[0].name &gt;= 5" is cut to
        /// "orders[0].name" and split into "orders[0]" and "name". Dots inside brackets do not
        /// split, so "map[a.b].x" gives "map[a.b]" and "x".
        /// </summary>
        public static List<string> SplitString(string str)
        {
            List<string> list = new List<string> { };

            bool in_brackets = false;
            int start_string = 0;

            // determines if the string contains any of those values, this value determines
            // the condition is present in the string, and should be removed.
            if (str.AsSpan().IndexOfAny(s_operatorChars) != -1)
            {
                // Operators are checked in this fixed order, not by their position, and only the
                // first one found cuts the string. Two-character operators come first, so "a>=5"
                // becomes "a" rather than "a>".
                if (str.Contains(">="))
                    str = str.Substring(0, str.IndexOf(">=")).Trim();
                else if (str.Contains("<="))
                    str = str.Substring(0, str.IndexOf("<=")).Trim();
                else if (str.Contains("<>"))
                    str = str.Substring(0, str.IndexOf("<>")).Trim();
                else if (str.Contains("!="))
                    str = str.Substring(0, str.IndexOf("!=")).Trim();
                else if (str.Contains("="))
                    str = str.Substring(0, str.IndexOf("=")).Trim();
                else if (str.Contains(">"))
                    str = str.Substring(0, str.IndexOf(">")).Trim();
                else if (str.Contains("<"))
                    str = str.Substring(0, str.IndexOf("<")).Trim();
                else if (str.Contains(":"))
                    str = str.Substring(0, str.IndexOf(":")).Trim();
            }

            // If the string contains the tokens, then split the string based on token position
            // Like this: [ , ]
            if (str.AsSpan().IndexOfAny(s_pathChars) != -1)
            {

                // Brackets are tracked as a single flag with no nesting count, so the first ']'
                // ends bracket mode.
                for (int i = 0; i < str.Length; i++)
                {
                    char ch = str[i];
                    if (ch == '[')
                        in_brackets = true;
                    else if (ch == ']')
                        in_brackets = false;
                    else if (ch == '.' && !in_brackets)
                    {
                        // Empty segments from leading or doubled dots are dropped. Middle segments
                        // are kept untrimmed, while the last one is trimmed.
                        string result = str.Substring(start_string, i - start_string);
                        if (result.Length > 0)
                            list.Add(result);
                        start_string = i + 1;
                    }
                }
                string lastString = str.Substring(start_string);
                if (lastString.Length > 0)
                    list.Add(lastString.Trim());
            }
            else
            {
                // Without path characters the trimmed string is the only segment, so an empty
                // input still yields one empty segment.
                list.Add(str.Trim());
            }

            return list;
        }

        /// <summary>
        /// numericNullableTypeAsZero is passed unchanged to every step of the walk.
        /// </summary>
        public static object GetObjectData(object obj, string path, bool numericNullableTypeAsZero)
        {
            List<string> list = SplitString(path);
            object o = obj;

            foreach (string s in list)
            {
                // Added for getting the proper object that will now also have an index
                // value to the statement: listname[0].name
                o = GetObject(o, s, numericNullableTypeAsZero);
                // A null at any step stops the walk, so a missing member or null value anywhere in
                // the path yields null.
                if (o == null)
                    return null;
            }
            return o;
        }

        /// <summary>
        /// The first set marks a path that needs the dot split, and the second marks a comparison
        /// to cut off.
        /// </summary>
        private static readonly SearchValues<char> s_pathChars = SearchValues.Create("[].");
        private static readonly SearchValues<char> s_operatorChars = SearchValues.Create("<>=:");

        /// <summary>
        /// Reflection lookups are cached by the type's full name plus ":" plus the member name, and
        /// are shared across threads.
        /// </summary>
        private static readonly ConcurrentDictionary<string, PropertyInfo> _propertyInfos = new ConcurrentDictionary<string, PropertyInfo>( );
        private static readonly ConcurrentDictionary<string, FieldInfo> _fieldInfos = new ConcurrentDictionary<string, FieldInfo>( );

        private static PropertyInfo GetPropertyInfo( Type t, string name )
        {
            var key = t.FullName + ":" + name;
            // Misses are stored as null too, so TryGetValue later succeeds with null and an absent
            // member is not looked up again. Two threads may both miss and both store the same
            // lookup.
            if ( !_propertyInfos.TryGetValue( key, out var info ) )
            {
                info = t.GetProperty( name );
                _propertyInfos[ key ] = info;
            }
            return info;
        }

        private static FieldInfo GetFieldInfo( Type t, string name )
        {
            var key = t.FullName + ":" + name;
            if ( !_fieldInfos.TryGetValue( key, out var info ) )
            {
                info = t.GetField( name );
                _fieldInfos[ key ] = info;
            }
            return info;
        }

        /// <summary>
        /// Resolves one segment against obj. A public property is tried before a field of the same
        /// name, and a bracketed index sends the work to GetIndexValue.
        /// </summary>
        private static object GetObject(object obj, string name, bool numericNullableTypeAsZero)
        {
            Type type = null;
            string key = null;
            string index = null;

            if (obj == null)
                return null;

            type = obj.GetType();

            // For "items[2]" the key is "items" and the index is "2". For "name" the index is the
            // empty string, which the checks below test for.
            GetKeyAndIndex(name, ref key, ref index);

            PropertyInfo propInfo = GetPropertyInfo( type, key );
            if (propInfo != null)
            {
                if (index != "")
                    return GetIndexValue(obj, key, index);

                Type propertyType = propInfo.PropertyType;
                object value = propInfo.GetValue(obj, null);
                // With numericNullableTypeAsZero set, a null int? gives 0 and a null decimal?
                // gives decimal.Zero. A null of any other type skips the return and continues to
                // the field lookup with the same key.
                if (numericNullableTypeAsZero && value == null)
                {      
                    if (propertyType == typeof(int?))
                        return 0;
                    if (propertyType == typeof(decimal?))
                        return decimal.Zero;
                }
                else
                {
                    return value;
                }
            }

            FieldInfo fldInfo = GetFieldInfo( type, key );
            if (fldInfo != null)
            {
                if (index != "")
                    return GetIndexValue(obj, key, index);
                return fldInfo.GetValue(obj);
            }

            return null;
        }

        /// <summary>
        /// Reads key from obj and then applies index to the result. Any exception, including a bad
        /// index or a null member value, is caught and returns null.
        /// </summary>
        private static object GetIndexValue(object obj, string key, string index)
        {
            FieldInfo fldInfo = null;
            object o = null;
            try
            {
                Type type = obj.GetType();

                PropertyInfo propInfo = GetPropertyInfo( type, key );

                if (propInfo == null)
                {
                    fldInfo = GetFieldInfo( type, key );
                    o = fldInfo.GetValue(obj);
                }
                else
                {
                    // A property with index parameters is an indexer with no value of its own to
                    // read, so the index is applied to obj itself.
                    if (propInfo.GetIndexParameters().Length == 0)
                        o = propInfo.GetValue(obj, null);
                    else
                        o = obj;
                }

                // Extra check to see if this is generic and an observable list
                // Only the observable list seems to work for reflection, but our building
                // mechanism uses only generic lists so this was added to handle it for now.
                bool IsObservable = false;
                Type parentType = o.GetType();
                // The walk starts at the base type, so o's own type name is not checked. Only
                // types with an ancestor whose name contains "ObservableCollection" match.
                while (parentType.BaseType != null)
                {
                    parentType = parentType.BaseType;
                    if (parentType.Name.Contains("ObservableCollection"))
                    {
                        IsObservable = true;
                        break;
                    }
                }

                // Matching collections are copied into a List<object> so the IList branch below
                // can index them by position.
                if( IsObservable && o is IEnumerable ie )
                {
                    List<object> list = new List<object>();
                    foreach (var item in ie)
                        list.Add(item);
                    o = list;
                }

                if (o is IList && o != null)
                {
                    IList l = o as IList;

                    // A non-numeric index on a list skips this branch and goes to InvokeMember.
                    if (int.TryParse(index, out int i))
                    {
                        // An empty list returns the integer 0, not null. An out-of-range index on
                        // a non-empty list throws, and the catch returns null.
                        if (l.Count == 0)
                            return 0;

                        return l[i];
                    }
                }

                // An empty member name asks for the type's default member, such as an indexer. It
                // is called with the index as an int or a string, as chosen by GetTypedIndex.
                return o.GetType().InvokeMember("",
                                          BindingFlags.FlattenHierarchy
                                          | BindingFlags.GetProperty
                                          | BindingFlags.Instance
                                          | BindingFlags.Public
                                          | BindingFlags.NonPublic
                                          | BindingFlags.Static
                                          | BindingFlags.GetField
                                          | BindingFlags.IgnoreCase
                                          | BindingFlags.IgnoreReturn
                                          | BindingFlags.InvokeMethod
                                          | BindingFlags.DeclaredOnly
                                          | BindingFlags.ExactBinding
                                          | BindingFlags.OptionalParamBinding,
                                          null,
                                          o,
                                          new object[] { GetTypedIndex(index) });
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the first '[' and the first ']' in name. The key is the text before '[', and the
        /// index is the text between them. Without both brackets the whole name is the key, and
        /// index is the empty string, never null.
        /// </summary>
        private static void GetKeyAndIndex(string name, ref string key, ref string index)
        {
            int startIndex = 0;
            int endIndex = 0;

            startIndex = name.IndexOf('[');
            endIndex = name.IndexOf(']');

            if (startIndex != -1 & endIndex != -1)
            {
                key = name.Substring(0, startIndex);
                index = name.Substring(startIndex + 1, endIndex - startIndex - 1);
            }
            else
            {
                key = name;
                index = "";
            }
        }

        /// <summary>
        /// Values that Util.IsNumeric accepts become an int, so "3" selects a position. All other
        /// values stay strings.
        /// </summary>
        private static object GetTypedIndex(string index)
        {
            if (Util.IsNumeric(index))
                return Convert.ToInt32(index);
            else
                return Convert.ToString(index);
        }
    }
}
