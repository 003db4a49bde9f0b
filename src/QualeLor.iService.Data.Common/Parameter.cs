/*
 * Plain settable holder for one named parameter: its value, size and direction. Fields that are
 * never set hold null or zero.
 */
using System.Data;

namespace QualeLor.iService.Data.Common
{
    public class Parameter
    {
        private string _name;
        private object _value;
        private int _size;
        private ParameterDirection _direction;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public int Size
        {
            get { return _size; }
            set { _size = value; }
        }

        public ParameterDirection Direction
        {
            get { return _direction; }
            set { _direction = value; }
        }
    }
}
