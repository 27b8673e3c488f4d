using System;
using System.Reflection;

namespace TankTest.Common
{
    /// <summary>
    /// Copies each public property of one object onto the same-named writable property of another,
    /// matching by name only.
    /// </summary>
    public class Converter
    {
        /// <summary>
        /// Enum targets take the source value cast to int, so a source property that is not an int
        /// or int-based enum throws an invalid cast.
        /// </summary>
        public static void CopyProperties<T, Q>(T Src, Q Dest)
            where T : new()
            where Q : new()
        {
            foreach (PropertyInfo SrcInfo in Src.GetType().GetProperties())
            {
                PropertyInfo DestInfo = Dest.GetType().GetProperty(SrcInfo.Name);
                object val = null;

                // Destination properties that are missing or read-only are skipped without error.
                if (DestInfo != null && DestInfo.GetSetMethod() != null)
                {
                    //als het om een enum type gaat van het type int dan -> sender.FailureCause.ToString()  bestaat niet voor een int variabele en geeft de exception !!
                    if (DestInfo.PropertyType.BaseType == typeof(Enum))
                    {
                        val = (int)SrcInfo.GetValue(Src, null);
                        DestInfo.SetValue(Dest, val, null);
                    }
                    else if (DestInfo.PropertyType == SrcInfo.PropertyType)
                    {
                        //The properties are of the same type and can be easily copied
                        val = SrcInfo.GetValue(Src, null);
                        DestInfo.SetValue(Dest, val, null);
                    }
                    else if ((DestInfo.PropertyType != SrcInfo.PropertyType)
                        && (!DestInfo.PropertyType.IsValueType && !DestInfo.PropertyType.IsPrimitive)
                        && SrcInfo.GetValue(Src, null) != null)
                    {

                        //The property is not of the same type in the source and destination and they are not of type value type and are not primitives. Hence we need to copy recusivesly
                        object obj = Activator.CreateInstance(DestInfo.PropertyType);
                        val = SrcInfo.GetValue(Src, null);
                        // Differing reference types get a fresh destination instance filled
                        // recursively; a null source value leaves the destination untouched.
                        CopyProperties(val, obj);
                        DestInfo.SetValue(Dest, obj, null);
                    }
                }
            }
        }
    }
}
