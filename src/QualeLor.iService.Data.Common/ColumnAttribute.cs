/*
 * Carries three settable values, a Name, a ColumnName and an Enabled flag, for a property: set
 * them all through the three-argument constructor, or use the parameterless one and assign them as
 * named properties.
 */
using System;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// At most one per property, and a property overriding it in a derived class does not carry it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]  
    public class ColumnAttribute : Attribute
    {
        private string _name;
        private string _columnName;
        private bool _enabled;

        public ColumnAttribute() { }

        public ColumnAttribute(string name, string columnName, bool enabled)
        {
            Name = name;
            ColumnName = columnName;
            Enabled = enabled;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public string ColumnName
        {
            get { return _columnName; }
            set { _columnName = value; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

    }
}
