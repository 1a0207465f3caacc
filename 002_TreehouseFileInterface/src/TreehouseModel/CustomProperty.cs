/*
 * Defines the typed custom properties (text, date, number and yes/no) that can be stored, compared
 * and serialized, plus UnparsedCustomProperty, a raw name/value/type record. The abstract
 * CustomProperty holds the name and makes each subclass supply its type, a copy, a value
 * comparison and a display string. Each subclass writes its value after the base name in
 * GetObjectData, and its deserializing constructor reads fields that newer file versions add only
 * when SerializationHelper.Singleton.Version says they are present. Date keeps month, day and year
 * and builds its display text from the culture reported by a shared, lazily created thread object.
 * CustomProperties is a plain list of these objects.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using System.Windows;
using System.Threading;
using System.Globalization;

namespace TreehouseModel
{
    //DOES NOT Make Copies of Values Passed In
    public class UnparsedCustomProperty
    {
        /// <summary>
        /// Raw property data as read, before conversion into one of the typed CustomProperty
        /// subclasses.
        /// </summary>
        public String name;
        public String value;
        public String linkedTo;
        /// <summary>
        /// Same member names and order as CustomProperty.PropertyTypes.
        /// </summary>
        public enum PropertyType { String, Date, Number, YesNo, Unknown}
        public UnparsedCustomProperty.PropertyType type;

        /// <summary>
        /// linkedTo defaults to an empty string when the caller has no link.
        /// </summary>
        public UnparsedCustomProperty(String name, String value, UnparsedCustomProperty.PropertyType type, String linkedTo = "")
        {
            this.name = name;
            this.value = value;
            this.type = type;
            this.linkedTo = linkedTo;
        }
    }

    /// <summary>
    /// Base for every typed property; the name is its only shared state and the only field written
    /// by this class's GetObjectData.
    /// </summary>
    [Serializable]
    public abstract class CustomProperty : ISerializable
    {
        #region ISerializable

        protected CustomProperty(SerializationInfo info, StreamingContext context)
        {
            this.propertyName = info.GetString("propertyName");
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("propertyName", this.propertyName);
        }

        #endregion

        #region Fields and Properties

        protected String propertyName;

        public enum PropertyTypes { String, Date, Number, YesNo, Unknown}
        public abstract CustomProperty.PropertyTypes PropertyType { get; }

        public abstract CustomProperty Copy();
        /// <summary>
        /// Compares name and value; each override casts obj to its own subclass and reads its
        /// fields, so obj is expected to be of the same subclass and not null.
        /// </summary>
        public abstract bool PropertiesEqual(CustomProperty obj);

        public String PropertyName
        { get { return this.propertyName; } set { this.propertyName = value; } }

        public abstract String StringValue { get; }

        #endregion

        
        public CustomProperty(String name)
        {
            this.propertyName = name;
        }

        #region Object Overrides
        
        /// <summary>
        /// Identity is name plus type only, so two properties with the same name and type but
        /// different values are equal here; PropertiesEqual is the value comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            CustomProperty comp = obj as CustomProperty;
            if (comp == null)
                return false;
            return (comp.PropertyName == this.PropertyName)
                && (comp.PropertyType == this.PropertyType);
        }

        /// <summary>
        /// Adds the type's enum number to the name's hash, so equal name and type always give the
        /// same hash, consistent with Equals.
        /// </summary>
        public override int GetHashCode()
        {
            return this.PropertyName.GetHashCode() + (int)this.PropertyType;
        }

        public override string ToString()
        {
            return this.PropertyName + " : " + this.StringValue;
        }

        #endregion
    }

    [Serializable]
    public class CustomStringProperty : CustomProperty, ISerializable
    {
        #region ISerializable

        protected CustomStringProperty(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.value = info.GetString("value");
            // The link was added in a later file version; older files leave linkedTo null, while
            // GetObjectData always writes it.
            if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.Linked_Custom_Props_5002)
                this.linkedTo = info.GetString("linkedTo");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("value", this.value);
            info.AddValue("linkedTo", this.linkedTo);
        }

        #endregion

        private String value;

        public CustomStringProperty(String name)
            : base(name)
        {
        }

        public CustomStringProperty(String name, String val, string link = "")
            :base(name)
        {
            this.value = val;
            this.linkedTo = link;
        }

        public String Value
        {
            get { return this.value; }
            set { this.value = value; }
        }
        public String LinkedTo
        {
            get { return this.linkedTo; }
            set { this.linkedTo = value; }
        }

        /// <summary>
        /// The copy keeps name and value but gets an empty link.
        /// </summary>
        public override CustomProperty Copy()
        {
            return new CustomStringProperty(this.propertyName, this.value, "");
        }

        /// <summary>
        /// The link is not part of the comparison.
        /// </summary>
        public override bool PropertiesEqual(CustomProperty obj)
        {
            CustomStringProperty comp = (obj as CustomStringProperty);
            return (this.propertyName == comp.propertyName)
                && (this.value == comp.value);
        }

        public override PropertyTypes PropertyType
        {
            get { return PropertyTypes.String; }
        }

        public override string  StringValue
        {
 	        get { return this.value; }
        }
        private string linkedTo;
    }

    /// <summary>
    /// Calendar date held as separate month, day and year numbers, plus a cached display string
    /// that may also hold the text it was parsed from.
    /// </summary>
    [Serializable]
    public class Date : ISerializable
    {
        #region Fields and Properties


        private int month;
        public int Month
        {
            get { return this.month; }
            set { this.month = value; }
        }

        private int day;
        public int Day
        {
            get { return this.day; }
            set { this.day = value; }
        }

        private int year;
        public int Year
        {
            get { return this.year; }
            set { this.year = value; }
        }

        private String dateString;
        /// <summary>
        /// A string set explicitly or parsed is returned as is; otherwise one is built once on
        /// first read and cached.
        /// </summary>
        public String DateString
        {
            get 
            {
                if (this.dateString == null)
                {
                    // The culture comes from the shared DateReaderThread's CurrentCulture, rebuilt
                    // by name as a new CultureInfo.
                    CultureInfo threadCulture = new CultureInfo(Date.DateReaderThread.CurrentCulture.Name);
                    String shortDatePattern = threadCulture.DateTimeFormat.ShortDatePattern;
                    String dateSeparator = threadCulture.DateTimeFormat.DateSeparator;
                    // The order of the parts follows the first and last letters of the short date
                    // pattern; e.g. "M/d/yyyy" with separator "/" gives month/day/year, so 3, 14,
                    // 2020 becomes "3/14/2020". Numbers are not zero-padded, and a pattern
                    // matching none of the six cases leaves the string null.
                    if (shortDatePattern.StartsWith("M") && shortDatePattern.EndsWith("y"))
                    {
                        this.dateString = this.month.ToString() + dateSeparator + this.day.ToString() + dateSeparator + this.year.ToString();
                    }
                    else if (shortDatePattern.StartsWith("M") && shortDatePattern.EndsWith("d"))
                    {
                        this.dateString = this.month.ToString() + dateSeparator + this.year.ToString() + dateSeparator + this.day.ToString();
                    }
                    else if (shortDatePattern.StartsWith("d") && shortDatePattern.EndsWith("y"))
                    {
                        this.dateString = this.day.ToString() + dateSeparator + this.month.ToString() + dateSeparator + this.year.ToString();
                    }
                    else if (shortDatePattern.StartsWith("d") && shortDatePattern.EndsWith("M"))
                    {
                        this.dateString = this.day.ToString() + dateSeparator + this.year.ToString() + dateSeparator + this.month.ToString();
                    }
                    else if (shortDatePattern.StartsWith("y") && shortDatePattern.EndsWith("M"))
                    {
                        this.dateString = this.year.ToString() + dateSeparator + this.day.ToString() + dateSeparator + this.month.ToString();
                    }
                    else if (shortDatePattern.StartsWith("y") && shortDatePattern.EndsWith("d"))
                    {
                        this.dateString = this.year.ToString() + dateSeparator + this.month.ToString() + dateSeparator + this.day.ToString();
                    }
                }
                return this.dateString; 
            }
            set { this.dateString = value; }
        }
        #region Date Parsing
        /// <summary>
        /// Shared by every Date and created on first access through DateReaderThread.
        /// </summary>
        private static Thread dateReaderThread = null;
        public static Thread DateReaderThread
        {
            get
            {
                if (dateReaderThread == null)
                    CreateNewThread();
                return dateReaderThread;
            }
        }
        private static void GetCultureInfoTH()
        {
            Date.cultureInfoTH = Thread.CurrentThread.CurrentCulture;
        }
        private static CultureInfo cultureInfoTH;
        /// <summary>
        /// Clears the cached data of the current culture before creating the named thread, whose
        /// delegate copies that thread's culture into cultureInfoTH when it runs.
        /// </summary>
        private static void CreateNewThread()
        {
            if ( Date.dateReaderThread == null)
            {
                System.Globalization.CultureInfo.CurrentCulture.ClearCachedData();
                Date.dateReaderThread = new Thread(delegate()
                {
                    GetCultureInfoTH();
                });
                Date.dateReaderThread.Name = "Date Reader Thread";
            }
        }
        #endregion

        #endregion

        #region Constructor & Copy Constructor

        /// <summary>
        /// Stores the given text as the display string as is, even if it does not match the
        /// numbers.
        /// </summary>
        public Date(int month, int day, int year, String date)
        {
            this.month = month;
            this.day = day;
            this.year = year;
            this.dateString = date;
        }

        /// <summary>
        /// Copies all four fields, including the cached display string.
        /// </summary>
        public Date(Date d)
        {
            this.month = d.month;
            this.day = d.day;
            this.year = d.year;
            this.dateString = d.dateString;
        }

        /// <summary>
        /// The text is read as a date of the thread culture. If it is no such date, every field
        /// stays at 0 and dateString stays null. The date text is then rebuilt from those zeros.
        /// </summary>
        public Date(String unparsed)
        {
            if (Date.DateReaderThread == null)
                CreateNewThread();

            DateTime parsedDate;
            // Parsing uses the same culture as the DateString getter, so text in that culture's
            // format reads back.
            CultureInfo threadCulture = new CultureInfo(Date.DateReaderThread.CurrentCulture.Name);

            if (DateTime.TryParse(unparsed, threadCulture, System.Globalization.DateTimeStyles.None, out parsedDate))
            {
                this.month = parsedDate.Month;
                this.day = parsedDate.Day;
                this.year = parsedDate.Year;
                this.dateString = unparsed;
            }
        }

        #endregion

        #region Object Overrides

        /// <summary>
        /// Compares only month, day and year; two dates with different display text are equal if
        /// the numbers match.
        /// </summary>
        public override bool Equals(object obj)
        {
            Date comp = obj as Date;
            if (comp == null)
                return false;
            return (this.month == comp.month) && (this.year == comp.year) && (this.day == comp.day);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return this.DateString;
        }

        #endregion

        #region ISerializable

        protected Date(SerializationInfo info, StreamingContext context)
        {
            this.month = info.GetInt32("month");
            this.day = info.GetInt32("day");
            this.year = info.GetInt32("year");

            // Files older than CustomDate_5000 carry no display string, so it stays null and is
            // rebuilt from the numbers on first read.
            if (SerializationHelper.Singleton.Version >= SerializationHelper.FileVersion.CustomDate_5000)
                this.dateString = info.GetString("dateString");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("month", this.month);
            info.AddValue("day", this.day);
            info.AddValue("year", this.year);
            info.AddValue("dateString", this.dateString);
        }

        #endregion
    }

    /// <summary>
    /// Date-valued property; a null date means no value and shows as an empty string.
    /// </summary>
    [Serializable]
    public class CustomDateProperty : CustomProperty, ISerializable
    {
        #region ISerializable

        protected CustomDateProperty(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.date = (Date)info.GetValue("date", typeof(Date));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("date", this.date);
        }

        #endregion

        Date date;

        public CustomDateProperty(String name)
            : base(name)
        {
        }

        /// <summary>
        /// Copies the given Date, so later edits to the caller's object do not change this
        /// property.
        /// </summary>
        public CustomDateProperty(String name, Date d)
            : base(name)
        {
            if (d != null)
                this.date = new Date(d);
        }

        /// <summary>
        /// An empty string leaves the date null; any other text is parsed by the Date constructor,
        /// and unparseable text yields a Date of zeros.
        /// </summary>
        public CustomDateProperty(String name, String value)
            :base(name)
        {
            if (value != "")
                this.date = new Date(value);
        }

        public Date Date
        {
            get { return this.date; }
            set { this.date = value; }
        }

        /// <summary>
        /// The constructor it calls copies the Date, so the copy does not share it with the
        /// original.
        /// </summary>
        public override CustomProperty Copy()
        {
            return new CustomDateProperty(this.propertyName, this.date);
        }

        /// <summary>
        /// object.Equals treats two null dates as equal and otherwise uses Date.Equals, which
        /// compares month, day and year.
        /// </summary>
        public override bool PropertiesEqual(CustomProperty obj)
        {
            CustomDateProperty comp = (obj as CustomDateProperty);
            return (this.propertyName == comp.propertyName)
                && object.Equals(this.date, comp.date);
        }

        public override String StringValue
        {
            get 
            {
                if (this.date == null)
                    return "";
                return this.date.ToString(); 
            }
        }

        public override PropertyTypes PropertyType
        {
            get { return PropertyTypes.Date; }
        }
    }

    /// <summary>
    /// Boxes a double in a serializable reference type, so a number property can have no value
    /// (null).
    /// </summary>
    [Serializable]
    public class DoubleWrapper : ISerializable
    {
        public double value;
        public DoubleWrapper(double d)
        {
            this.value = d;
        }

        protected DoubleWrapper(SerializationInfo info, StreamingContext context)
        {
            this.value = info.GetDouble("value");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("value", this.value);
        }
    }

    [Serializable]
    public class CustomNumberProperty : CustomProperty, ISerializable
    {
        #region ISerializable

        protected CustomNumberProperty(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.value = (DoubleWrapper)info.GetValue("value", typeof(DoubleWrapper));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("value", this.value);
        }

        #endregion

        DoubleWrapper value;

        public CustomNumberProperty(String name)
            :base(name)
        {
        }

        /// <summary>
        /// Parses with the invariant culture, so "3.5" is read as three and a half whatever the
        /// user's culture; text that is not a number makes Double.Parse throw, and an empty string
        /// leaves the value null.
        /// </summary>
        public CustomNumberProperty(String name, String val)
            :base(name)
        {
            if (val != "")
                Value = new DoubleWrapper(Double.Parse(val, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Wraps the number again, so the property never shares a wrapper with the caller.
        /// </summary>
        public CustomNumberProperty(String name, DoubleWrapper val)
            : base(name)
        {
            if (val != null)
                this.value = new DoubleWrapper(val.value);
        }

        public DoubleWrapper Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override CustomProperty Copy()
        {
            return new CustomNumberProperty(this.propertyName, this.value);
        }

        /// <summary>
        /// Null-aware: two missing values are equal, a missing and a present value are not, and
        /// otherwise the doubles are compared exactly.
        /// </summary>
        public override bool PropertiesEqual(CustomProperty obj)
        {
            CustomNumberProperty comp = (obj as CustomNumberProperty);
            return (this.propertyName == comp.propertyName)
                && (this.value == null ? comp.value == null
                    : comp.value != null && this.value.value == comp.value.value);
        }

        public override String StringValue
        {
            get 
            {
                if (this.Value == null)
                    return "";
                // Formats with the current culture, unlike the string constructor, which parses
                // with the invariant culture.
                return this.value.value.ToString() ?? "";
            }
        }

        public override PropertyTypes PropertyType
        {
            get { return PropertyTypes.Number; }
        }
    }

    [Serializable]
    public class CustomYesNoProperty : CustomProperty, ISerializable
    {
        #region ISerializable

        protected CustomYesNoProperty(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.yes = info.GetBoolean("yes");
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("yes", this.yes);
        }

        #endregion

        bool yes;

        public CustomYesNoProperty(String name)
            :base(name)
        {
        }

        public CustomYesNoProperty(String name, bool yes)
            :base(name)
        {
            this.yes = yes;
        }

        /// <summary>
        /// Matches "yes" and "no" case-insensitively; any other text leaves the value false.
        /// </summary>
        public CustomYesNoProperty(String name, String yes)
            :base(name)
        {
            if (yes.ToLower() == "yes")
                this.yes = true;
            else
                if (yes.ToLower() == "no")
                    this.yes = false;
        }

        public bool Yes
        {
            get { return this.yes;}
            set { this.yes = value;}
        }

        public override CustomProperty Copy()
        {
            return new CustomYesNoProperty(this.propertyName, this.yes);
        }

        public override bool PropertiesEqual(CustomProperty obj)
        {
            CustomYesNoProperty comp = (obj as CustomYesNoProperty);
            return (this.propertyName == comp.propertyName)
                && (this.yes == comp.yes);
        }

        public override PropertyTypes PropertyType
        {
            get { return PropertyTypes.YesNo; }
        }

        /// <summary>
        /// Returns "Yes" or "No", which the string constructor reads back to the same value.
        /// </summary>
        public override string StringValue
        {
            get 
            {
                if (this.yes == false)
                    return "No";
                else
                    return "Yes";
            }
        }
    }

    /// <summary>
    /// Ordered list of properties; adds nothing to List, so duplicates and nulls are not filtered.
    /// </summary>
    [Serializable]
    public class CustomProperties: List<CustomProperty>
    {
        public CustomProperties() 
            : base()
        {
        }
    }
}
