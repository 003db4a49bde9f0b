/*
 * Attribute that marks a class with a table name, taken in the constructor and replaceable
 * afterwards through the Name property.
 */
using System;

namespace QualeLor.iService.Data.Common
{
    /// <summary>
    /// Class属性，用于标记Class为数据库表
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class TableAttribute : Attribute
    {
        private string _name;

        public TableAttribute(string name)
        {
            this.Name = name;
        }

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }
    }
}
