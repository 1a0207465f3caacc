/*
 * Plain data holders for a table. ColoumnModel describes one column: its name, a type code, flags
 * and a width. RowModel holds one BOM line: item number, reference, manufacturer, mark,
 * description, tag, quantity, location path and length. Both have public parameterless
 * constructors and read/write properties. The constructors start every string as empty and every
 * number as zero, so a fresh object reads empty text rather than null.
 */
using System;
using System.Xml.Serialization;
using System.Dynamic;

namespace epdmconnector
{
    /// <summary>
    /// ColoumnType and Flags are plain integers with no checks; their meaning is set by whatever
    /// code fills them in.
    /// </summary>
    public class ColoumnModel
    {
        private string _coloumnName;
        private int _coloumnType;
        private int _flags;
        private int _width;

        public string ColoumnName
        {
            get
            {
                return _coloumnName;
            }
            set
            {
                // The setter accepts null, so the empty default holds only until a caller assigns
                // null.
                _coloumnName = value;
            }
        }

        public int ColoumnType
        {
            get
            {
                return _coloumnType;    
            }
            set
            {
                _coloumnType = value;
            }
        }

        public int Flags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// The setter enforces no unit or range, so negative widths are stored as given.
        /// </summary>
        public int Width
        {
            get
            {
                return _width;
            }
            set
            {
                _width = value;
            }
        }

        public ColoumnModel()
        {
            this._width = 0;
            this._flags = 0;
            this._coloumnType = 0;
            this._coloumnName = "";
        }
    }

    /// <summary>
    /// One BOM line as flat values; the setters do no validation, and any relation between fields
    /// is up to the caller.
    /// </summary>
    public class RowModel
    {
        private int _itemNumber;
        private string _reference;
        private string _manufacturer;
        private string _mark;
        private string _description;
        private string _tag;
        /// <summary>
        /// Quantity is held as text, so callers must parse it before doing arithmetic, and
        /// non-numeric text is kept as is.
        /// </summary>
        private string _quantity;
        private string _locationPath;
        /// <summary>
        /// Length is a double with no fixed unit and no check on its sign.
        /// </summary>
        private double _length;

        public int ItemNumber
        {
            get
            {
                return _itemNumber;
            }
            set
            {
                _itemNumber = value;
            }
        }

        public string Reference
        {
            get
            {
                return _reference;
            }
            set
            {
                _reference = value;                
            }
        }

        public string Manufacturer
        {
            get
            {
                return _manufacturer;
            }
            set
            {
                _manufacturer = value;
            }
        }

        public string Mark
        {
            get
            {
                return _mark;
            }
            set
            {
                _mark = value;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
            }
        }

        public string Tag
        {
            get
            {
                return _tag;
            }
            set
            {
                _tag = value;
            }
        }

        public string Quantity
        {
            get
            {
                return _quantity;
            }
            set
            {
                _quantity = value;
            }
        }

        public string LocationPath
        {
            get
            {
                return _locationPath;
            }
            set
            {
                _locationPath = value;
            }
        }

        public double Length
        {
            get
            {
                return _length;
            }
            set
            {
                _length = value;
            }
        }

        public RowModel()
        {
            // Item number 0 marks a row that has not been numbered yet.
            _itemNumber = 0;
            _reference = "";
            _manufacturer = "";
            _mark = "";
            _description = "";
            _tag = "";
            _quantity = "";
            _locationPath = "";
            _length = 0;
        }
    }
}
