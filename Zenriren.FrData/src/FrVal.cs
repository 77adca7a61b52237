/*
 * Wraps an arbitrary value and converts it on request to a fixed set of target types (Guid,
 * string, bool, the integer and floating types, DateTime), giving a caller-supplied default when
 * it cannot convert. Setting Value clears two caches: the detected ValueType, which is recomputed
 * lazily from ValidTypes, and a one-entry record of the last conversion. Each To* method returns
 * the raw value when it already has the target type. Otherwise it reuses the record if that record
 * holds a successful conversion to the same target, and if not it converts and stores the outcome
 * through LastConversionSet. Get picks the To* method from a Type. Static helpers parse numbers
 * from text and write values as "TypeName=text".
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Zenriren.Basic;
using System.Data;

using log4net;


namespace Zenriren.FrData
{
    /// <summary>
    /// Equality and ordering look at the detected ValueType first and only then at the wrapped
    /// values, so a boxed Int32 5 and an Int64 5 are neither equal nor compared by number.
    /// </summary>
    public class FrVal : IEquatable<FrVal>, IComparable<FrVal>
    {

        //
        // !! not an in this scope defined Type would need to added in FrFalue.cs:
        // * ValidTypes
        // * ToINT16(), ToINT32() ...
        //
        public static bool dolog = false;

        #region Value
        /// <summary>
        /// Raw storage that the conversion code reads directly; it is written only through the
        /// Value setter, which unwraps FrVal arguments, so it does not hold a FrVal.
        /// </summary>
        private object _Value { get; set; }
        public object Value
        {
            get
            {
                return _Value;
            }
            set
            {
                // Unwrapping keeps wrappers from nesting: assigning a FrVal stores that wrapper's
                // inner value, not the wrapper itself.
                if (value is FrVal)
                    _Value = ((FrVal)value).Value;
                else
                    _Value = value;
                // The reset has to follow the assignment, otherwise ValueType and the cached
                // conversion would still describe the previous value.
                Value_ResetInformation();
                if (dolog)
                {
                    ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                    log.Debug("Value neu gesetzt.");
                }
            }
        }
        /// <summary>
        /// Clears the cached type and puts UnknownType into the conversion record; no To* method
        /// uses UnknownType as its target, so the next conversion is computed afresh.
        /// </summary>
        private void Value_ResetInformation()
        {
            if (dolog)
            {
                ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                log.Debug("ResetValueInformation");
            }
            _ValueType = null;
            // With logging on, LastConversionSet reads ValueType, which recomputes the type from
            // the value that was just stored.
            LastConversionSet(true, null, typeof(UnknownType));
        }

        #region Constructor
        /// <summary>
        /// Both branches go through the Value setter, so the type cache and conversion record start
        /// out reset.
        /// </summary>
        public FrVal(object o)
        {
            if (dolog)
            {
                ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                log.Debug("Value initialisiert");
            }
            if (o is FrVal)
                Value = ((FrVal)o).Value;
            else
                Value = o;
        }
        /// <summary>
        /// Leaves _Value null, so IsNull is true and ValueType is DBNull; LastConversionType stays
        /// null and LastConversionSuccess false until Value is first set.
        /// </summary>
        public FrVal()
        { }
        #endregion

        /// <summary>
        /// Checks the raw value: both a C# null and DBNull.Value count as null.
        /// </summary>
        public bool IsNull
        {
            get
            {
                if (_Value == null) return true;
                if (_Value is System.DBNull) return true;
                return false;
            }
        }
        /// <summary>
        /// Goes by the detected type, so besides null and DBNull it is also true for any value
        /// whose runtime type is not in ValidTypes (e.g. a DataRow); the conversions treat all of
        /// these as having nothing to convert.
        /// </summary>
        public bool IsNullType
        {
            get
            {
                if (_Value == null) return true;
                if (ValueType == typeof(System.DBNull)) return true;
                if (ValueType == typeof(UnknownType)) return true;
                return false;
            }
        }
        /// <summary>
        /// ValueType is already mapped, so this is false only when the value's type fell through to
        /// UnknownType.
        /// </summary>
        public bool IsTypeOk
        {
            get
            {
                return IsTypeSupported(ValueType);
            }
        }
        /// <summary>
        /// Byte, Int16, Int32, Int64, Double, Single and Decimal count; Boolean does not.
        /// </summary>
        public bool IsNumeric
        {
            get
            {
                return IsNumericType(ValueType);
            }
        }
        public bool IsNumericOrString
        {
            get
            {
                return IsNumericOrStringType(ValueType);
            }
        }

        /// <summary>
        /// True only for Double, Single and Decimal; ToString and ToBoolean use it to choose
        /// between the double and Int64 paths.
        /// </summary>
        public bool IsNumericDecimal
        {
            get
            { return IsNumericDecimalType(ValueType); }
        }


        #region ValueType
        /// <summary>
        /// Null means not computed yet; the Value setter sets it back to null.
        /// </summary>
        private Type _ValueType { get; set; }
        public Type ValueType
        {
            get
            {
                // Computed on the first read after each set; a null value maps to DBNull through
                // GetValueType(object).
                if (_ValueType == null)
                {
                    _ValueType = GetValueType(_Value);
                    if (dolog)
                    {
                        ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                        log.Debug("Value Type ermittelt: " + _ValueType.Name);
                    }
                }
                return _ValueType;
            }
        }
        #endregion

        #endregion

        #region LastConversion
        /// <summary>
        /// These three form a one-entry cache keyed by target type and shared by all To* methods;
        /// the setters are public, so outside code can also change what a later conversion returns.
        /// </summary>
        public bool LastConversionSuccess { get; set; }
        public object LastConversionResult { get; set; }
        public Type LastConversionType { get; set; }

        /// <summary>
        /// Stores the outcome of a conversion; success decides whether the To* methods may reuse
        /// result on a later call with the same target type.
        /// </summary>
        public void LastConversionSet(bool success, object result, Type type)
        {
            LastConversionSuccess = success;
            LastConversionResult = result;
            LastConversionType = type;
            if (dolog)
            {
                ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

                string resultStr = "NULL";
                if (result != null) resultStr = result.ToString();

                log.Debug(
                    string.Format("Conversion from '{0}' to '{1}', Success:{2}, Returns:{3}",
                    ValueType.Name, type.Name, success.ToString(), resultStr)
                    );
            }
        }
        /// <summary>
        /// Unboxes the stored result, so T has to match the type that was stored; the To* methods
        /// call this only after checking LastConversionType against their own target.
        /// </summary>
        public T LastConversionGet<T>()
        {
            if (dolog)
            {
                ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                log.Debug("Return Last Conversion '" + typeof(T).Name + "'.");
            }
            return (T)LastConversionResult;
        }

        #endregion

        #region STATIC CheckIF Methods

        /// <summary>
        /// Needs an exact match, so types outside the list, such as Char, UInt32 or subclasses, map
        /// to UnknownType and an error is logged on each such call.
        /// </summary>
        public static Type GetValueType(Type type)
        {
            if (ValidTypes.Contains(type))
                return type;
            else
            {
                ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                log.Error("Not supported Type: '" + type.Name + "', must be added to FrVal.cs");
                return typeof(UnknownType);
            }
        }
        /// <summary>
        /// NEVER! trust in type value from DB. cause they are leaved over from earlier versions
        /// </summary>
        /// <param name="o"></param>
        /// <returns></returns>
        public static Type GetValueType(object o)
        {
            if (o == null)
                return typeof(DBNull);
            else
                return GetValueType(o.GetType());
        }

        private static Type[] _ValidTypes { get; set; }
        /// <summary>
        /// Built once on first use and then shared by every caller; the type-checking, default and
        /// name-lookup methods all depend on its contents.
        /// </summary>
        public static Type[] ValidTypes
        {
            get
            {
                if (_ValidTypes == null)
                {
                    // Object, DBNull and UnknownType are listed so that they map to themselves
                    // instead of falling through to UnknownType.
                    _ValidTypes = new Type[]{
                    typeof(System.Guid),
                    typeof(System.String),
                    typeof(System.Boolean),
                    typeof(System.Byte),
                    typeof(System.Int16),
                    typeof(System.Int32),
                    typeof(System.Int64),
                    typeof(System.Double),
                    typeof(System.Single),
                    typeof(System.Decimal),
                    typeof(System.DateTime),
                    typeof(System.Object),
                    typeof(System.DBNull),
                    typeof(UnknownType)
                };
                }
                return _ValidTypes;
            }
        }

        /// <summary>
        /// Matches the short CLR type name without regard to case, so "int32" gives Int32, but the
        /// C# keyword "int" matches nothing and gives UnknownType.
        /// </summary>
        public static Type GetValueType_ByName(string typeName)
        {
            // SLOW
            for (int i = 0; i < ValidTypes.Length; i++)
            {
                if (ValidTypes[i].Name.Equals(typeName, StringComparison.OrdinalIgnoreCase)) return ValidTypes[i];
            }
            return typeof(UnknownType);
        }

        /// <summary>
        /// Looks up the enum member's name as a type name, so a member whose name matches no entry
        /// in ValidTypes gives UnknownType.
        /// </summary>
        public static Type GetValueType(FrValueType frValType)
        {
            return GetValueType_ByName(frValType.ToString());
        }


        /// <summary>
        /// Lazily filled cache of all FrValueType members, used by the name lookups below.
        /// </summary>
        public static FrValueType[] _validValueTypes { get; set; }
        public static FrValueType[] ValidValueTypes
        {
            get
            {
                if (_validValueTypes== null)
                {
                    _validValueTypes = (FrValueType[])Enum.GetValues(typeof(FrValueType));
                }
                return _validValueTypes;
            }
        }
        
        /// <summary>
        /// Case-insensitive name match over the enum members; text that matches no member gives
        /// FrValueType.UnknownType.
        /// </summary>
        public static FrValueType GetFrValueType(string typeName)
        {
            // SLOW
            foreach (FrValueType value in ValidValueTypes)
            {
                if (value.ToString().Equals(typeName, StringComparison.OrdinalIgnoreCase))
                {
                    return value;
                }
            }
            return FrValueType.UnknownType;
        }
        /// <summary>
        /// Uses Type.Name, so for typeof(Int32) this looks for a member named "Int32" in any letter
        /// case.
        /// </summary>
        public static FrValueType GetFrValueType(Type type)
        {
            return GetFrValueType(type.Name);
        }

        /// <summary>
        /// The array is rebuilt on each call and matched exactly, so a nullable or boxed-as-object
        /// type does not count as numeric.
        /// </summary>
        public static bool IsNumericType(Type type)
        {
            Type[] NumericTypes = {
                typeof(System.Byte),
                typeof(System.Int16),
                typeof(System.Int32),
                typeof(System.Int64),
                typeof(System.Double),
                typeof(System.Single),
                typeof(System.Decimal)
            };
            return NumericTypes.Contains(type);
        }
        public static bool IsNumericDecimalType(Type type)
        {
            Type[] NumericDecimalTypes = {
                typeof(System.Double),
                typeof(System.Single),
                typeof(System.Decimal)
            };
            return NumericDecimalTypes.Contains(type);
        }
        /// <summary>
        /// String passes here too, alongside the seven numeric types.
        /// </summary>
        public static bool IsNumericOrStringType(Type type)
        {
            if (type == typeof(System.String)) return true;
            return IsNumericType(type);
        }

        /// <summary>
        /// The type goes through GetValueType first, so an unlisted type also produces a logged
        /// error before false is returned.
        /// </summary>
        public static bool IsTypeSupported(Type type)
        {
            return (GetValueType(type) != typeof(UnknownType));
        }
        /// <summary>
        /// Null counts as supported, since it maps to DBNull rather than UnknownType.
        /// </summary>
        public static bool IsTypeSupported(object o)
        {
            return (GetValueType(o) != typeof(UnknownType));
        }
        #endregion

        #region STATIC Get TypeDefault
        /// <summary>
        /// all type-conversion targets
        /// </summary>
        /// <param name="_type"></param>
        /// <returns></returns>
        public static object GetTypeDefault(Type _type)
        {
            Type type = GetValueType(_type);
            if (type == typeof(System.Guid)) return System.Guid.Empty;
            if (type == typeof(System.String)) return "";
            if (type == typeof(System.Boolean)) return false;

            if (type == typeof(System.Byte)) return (Byte)(0);
            if (type == typeof(System.Int16)) return (Int16)(0);
            if (type == typeof(System.Int32)) return (Int32)(0);
            if (type == typeof(System.Int64)) return (Int64)(0);
            if (type == typeof(System.Double)) return (Double)(0);
            if (type == typeof(System.Single)) return (Single)(0);
            if (type == typeof(System.Decimal)) return (Decimal)(0);

            if (type == typeof(System.DateTime)) return DateTime.MinValue;
            if (type == typeof(System.Object)) return DBNull.Value;
            if (type == typeof(System.DBNull)) return DBNull.Value;

            if (type == typeof(UnknownType)) return DBNull.Value;

            throw new Exception("Unsupported Type");
        }
        /// <summary>
        /// all Type Supported for conversion
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public static T GetTypeDefault<T>()
        {
            // The cast unboxes the result, so for a T outside ValidTypes (e.g. char) the
            // DBNull.Value default cannot be cast and an InvalidCastException is thrown.
            return (T)GetTypeDefault(typeof(T));
        }
        #endregion

        #region Get Generic

        /// <summary>
        /// Dispatches on the exact target type, and each object overload it calls unboxes
        /// defaultValue to that type; the default must therefore be boxed as the target type, e.g.
        /// an Int32 default for an Int64 target throws InvalidCastException.
        /// </summary>
        public object Get(object defaultValue, Type targetType)
        {
            if (targetType == typeof(System.Guid)) return ToGuid(defaultValue);
            if (targetType == typeof(System.String)) return ToString(defaultValue);
            if (targetType == typeof(System.Boolean)) return ToBoolean(defaultValue);

            if (targetType == typeof(System.Byte)) return ToByte(defaultValue);
            if (targetType == typeof(System.Int16)) return ToInt16(defaultValue);
            if (targetType == typeof(System.Int32)) return ToInt32(defaultValue);
            if (targetType == typeof(System.Int64)) return ToInt64(defaultValue);

            if (targetType == typeof(System.Double)) return ToDouble(defaultValue);
            if (targetType == typeof(System.Single)) return ToSingle(defaultValue);
            if (targetType == typeof(System.Decimal)) return ToDecimal(defaultValue);

            if (targetType == typeof(System.DateTime)) return ToDateTime(defaultValue);

            // A DBNull target needs no conversion and leaves the conversion record untouched.
            if (targetType == typeof(System.DBNull)) return DBNull.Value;
            // An UnknownType target returns the default unchanged and does not touch the
            // conversion record either.
            if (targetType == typeof(UnknownType)) return defaultValue;

            // all conversion targets
            throw new Exception(string.Format("Get from '{0}' to '{1}' not implemented.", ValueType.Name, targetType.Name));
        }
        /// <summary>
        /// An unsupported target such as DataRow gets DBNull.Value as its default and then reaches
        /// the not-implemented exception in the overload above.
        /// </summary>
        public object Get(Type targetType)
        {
            // generischer default Wert
            return Get(GetTypeDefault(targetType), targetType);
        }
        /// <summary>
        /// The enum is turned into a Type by name; a member that matches no supported type becomes
        /// UnknownType, and Get then returns DBNull.Value.
        /// </summary>
        public object Get(FrValueType targetType)
        {
            return Get(GetValueType(targetType));
        }
        /// <summary>
        /// The cast also unboxes, so T has to match the type that the dispatch returns.
        /// </summary>
        public T Get<T>(object defaultValue)
        {
            return (T)Get(defaultValue, typeof(T));
        }
        public T Get<T>()
        {
            return (T)Get(GetTypeDefault(typeof(T)), typeof(T));
        }
        #endregion



        /// <summary>
        /// Formats the value as "(TypeName)text", e.g. a boxed Int32 5 gives "(Int32)5".
        /// </summary>
        public string ToInfo()
        {
            return "(" + ValueType.Name + ")" + Value.ToString();
        }

        #region ToGuid
        /// <summary>
        /// Guid values come back directly; only strings are tried, anything else records a failure
        /// and gives the default.
        /// </summary>
        public System.Guid ToGuid(System.Guid defaultValue)
        {
            System.Guid result;

            if (_Value is System.Guid)
                result = (System.Guid)_Value;
            else
            {
                Type targetType = typeof(System.Guid);

                // The cache is read on the target type and only after a successful conversion, so
                // a failed one gives the default of each call; every setter of Value clears it
                // through Value_ResetInformation, so it never serves a result left from an earlier
                // value.
                if (LastConversionType == targetType && LastConversionSuccess)
                    result = (System.Guid)this.LastConversionGet<System.Guid>();
                else
                {
                    // already try conversion

                    result = defaultValue;
                    bool converted = false;
                    if (_Value is string)
                    {
                        string str = (string)_Value;
                        // Only 36- or 38-character strings reach the Guid constructor, e.g. the
                        // hyphenated form or that form in braces; a 32-digit string without
                        // hyphens is not tried and gets the default.
                        if (str.Length == 36 || str.Length == 38)
                        {
                            System.Guid guid;
                            // A constructor exception is swallowed, so converted stays false and
                            // the failure is recorded below.
                            try
                            {
                                guid = new System.Guid(str);
                                LastConversionSet(true, guid, targetType);
                                result = guid;
                                converted = true;
                            }
                            catch
                            {
                            }
                        }
                    }

                    if (!converted)
                    {
                        LastConversionSet(false, defaultValue, targetType);
                        result = defaultValue;
                    }
                }
            }
            return result;
        }
        public System.Guid ToGuid()
        {
            return ToGuid(GetTypeDefault<System.Guid>());
        }
        /// <summary>
        /// Unboxes the default, so it has to be a boxed Guid; a null default throws
        /// NullReferenceException.
        /// </summary>
        public System.Guid ToGuid(object defaultValue)
        {
            return ToGuid((System.Guid)defaultValue);
        }
        #endregion

        #region ToString
        /// <summary>
        /// A string value comes back unchanged even when a Format is given, and this path writes no
        /// conversion record.
        /// </summary>
        public string ToString(string defaultValue, string Format)
        {
            if (_Value is string)
            {
                return (string)_Value; // ToStrings overrides
            }
            else
            {
                Type targetType = typeof(string);

                // A result made with a format, or from the default, is not reused.
                if (LastConversionType == targetType && LastConversionSuccess && string.IsNullOrEmpty(Format))
                    return this.LastConversionGet<string>();
                else
                {
                    // already try conversion

                    // Conversion
                    string result = defaultValue;

                    // Null and unsupported types keep the default.
                    if (IsNullType) { }
                    else if (IsNumeric)
                    {
                        // Floating values with a format go through double, e.g. 2.5 with "0.00"
                        // gives "2.50"; integers with a format go through Int64, e.g. 42 with "D5"
                        // gives "00042". Both use the current culture.
                        if (IsNumericDecimal)
                        {
                            if (string.IsNullOrEmpty(Format))
                            {
                                result = Value.ToString();
                            }
                            else
                            {
                                result = Convert.ToDouble(Value).ToString(Format);
                            }
                        }
                        else
                        {
                            if (string.IsNullOrEmpty(Format))
                            {
                                result = Value.ToString();
                            }
                            else
                            {
                                result = Convert.ToInt64(Value).ToString(Format);
                            }
                        }
                    }
                    else if (ValueType == typeof(System.DateTime))
                    {
                        // The cast is safe here because ValueType was detected as DateTime; with
                        // no format the current culture's default pattern is used.
                        System.DateTime d = (System.DateTime)Value;
                        if (string.IsNullOrEmpty(Format))
                            result = d.ToString();
                        else
                            result = d.ToString(Format);
                    }
                    else
                    {
                        //Conversion not implemented
                        result = Value.ToString();
                    }

                    // Only a result without a format is kept; for null types the default was used,
                    // which is recorded as no success.
                    if (string.IsNullOrEmpty(Format)) LastConversionSet(!IsNullType, result, targetType);
                    return result;
                }
            }
        }
        public string ToString(string defaultValue)
        {
            return ToString(defaultValue, "");
        }
        /// <summary>
        /// The default is an empty string, so a null or DBNull value prints as "" and string
        /// concatenation with a FrVal gives the converted text.
        /// </summary>
        public override string ToString()
        {
            return ToString(GetTypeDefault<System.String>());
        }
        /// <summary>
        /// The cast accepts null but throws InvalidCastException for any non-string default.
        /// </summary>
        public string ToString(object defaultValue)
        {
            return ToString((string)defaultValue);
        }
        #endregion

        #region ToBoolean
        /// <summary>
        /// A bool value comes back directly; numbers and strings are converted, while DateTime,
        /// Guid and null types keep the default and count as failures.
        /// </summary>
        public bool ToBoolean(bool defaultValue)
        {
            if (_Value is bool)
            {
                return (bool)_Value;
            }
            else
            {
                Type targetType = typeof(bool);

                if (LastConversionType == targetType && LastConversionSuccess)
                    return this.LastConversionGet<bool>();
                else
                {
                    // already try conversion

                    // Conversion
                    bool result = defaultValue;
                    bool convSuccess = false;

                    if (IsNullType) { }
                    else if (IsNumeric)
                    {
                        if (IsNumericDecimal)
                        {
                            double intValue = Convert.ToDouble(Value);
                            // Zero is false, any other number true.
                            result = intValue != 0;
                        }
                        else
                        {
                            Int64 intValue = Convert.ToInt64(Value);
                            result = intValue != 0;
                        }
                        convSuccess = true;
                    }
                    else if (ValueType == typeof(string))
                    {
                        // @param: parsing string[] szenarios
                        string[] textScenarios = { "j", "J", "Ja", "y", "Yes", "true", "True" };
                        if (textScenarios.Contains((string)Value))
                            result = true;
                        convSuccess = true;
                    }
                    LastConversionSet(convSuccess, result, targetType);
                    return result;
                }
            }
        }
        public bool ToBoolean()
        {
            return ToBoolean(GetTypeDefault<bool>());
        }
        /// <summary>
        /// Unboxes the default, so it has to be a boxed bool.
        /// </summary>
        public bool ToBoolean(object defaultValue)
        {
            return ToBoolean((bool)defaultValue);
        }
        #endregion

        #region ToNumeric
        /// <summary>
        /// Shared by all numeric To* methods. Bool values go through System.Convert (true gives 1),
        /// strings through the text parsers below, DateTime only to long as ticks, and numbers
        /// through System.Convert. Any exception on these paths leaves the default and records a
        /// failure.
        /// </summary>
        public T ToNumeric<T>(T defaultValue)
        {
            if (_Value is T)
            {
                return (T)_Value;
            }
            else
            {
                Type targetType = typeof(T);

                // A failed conversion is not reused, so each call gets its own default.
                if (LastConversionType == targetType && LastConversionSuccess)
                    return (T)LastConversionResult;
                else
                {
                    // already try conversion

                    // Conversion
                    T result = defaultValue;
                    bool convSuccess = false;

                    if (IsNullType)
                    {
                        // none
                    }
                    else if (ValueType == typeof(bool))
                    {
                        try
                        {
                            // System.Convert turns true into 1 and false into 0 for every numeric
                            // target.
                            result = (T)ConvertTo(Value, typeof(T));
                            convSuccess = true;
                        }
                        catch
                        {
                        }
                    }
                    else if (ValueType == typeof(string))
                    {
                        try
                        {
                            // Floating targets parse the text as decimal so the fraction is kept,
                            // e.g. "12,5" gives 12.5; integer targets cut it off, e.g. "12.7"
                            // gives 12, not 13.
                            if (IsNumericDecimalType(targetType))
                            {
                                decimal s = String2Decimal((string)Value);
                                // An out-of-range result throws inside the try, e.g. "300" to Byte
                                // gives an OverflowException and the default.
                                result = (T)ConvertTo(s, typeof(T));
                            }
                            else
                            {
                                long s = String2Int64((string)Value);
                                result = (T)ConvertTo(s, typeof(T));
                            }
                            convSuccess = true;
                        }
                        catch
                        {
                        }
                    }
                    else if (ValueType == typeof(System.DateTime) && targetType == typeof(long))
                    {
                        long s;
                        // Ticks are what ToDateTime reads from an Int64, so a DateTime converted
                        // to long and back keeps its value.
                        s = ((DateTime)Value).Ticks; // dateTime.Ticks
                        result = (T)(object)s;
                        convSuccess = true;
                    }
                    else if (IsNumeric)
                    {
                        try
                        {
                            // System.Convert rounds floating values to the nearest even integer,
                            // e.g. 2.5 gives 2 and 3.5 gives 4; out-of-range values throw and give
                            // the default.
                            result = (T)ConvertTo(Value, typeof(T));
                            convSuccess = true;
                        }
                        catch
                        {
                        }
                    }
                    LastConversionSet(convSuccess, result, targetType);
                    return result;
                }
            }
        }
        public Byte ToByte(Byte defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Byte ToByte()
        {
            return ToNumeric(GetTypeDefault<Byte>());
        }
        /// <summary>
        /// Each object overload unboxes its default exactly, so passing a boxed Int32 where Byte is
        /// expected throws InvalidCastException.
        /// </summary>
        public Byte ToByte(object defaultValue)
        {
            return ToByte((Byte)defaultValue);
        }
        public Int16 ToInt16(Int16 defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Int16 ToInt16()
        {
            return ToNumeric(GetTypeDefault<Int16>());
        }
        public Int16 ToInt16(object defaultValue)
        {
            return ToInt16((Int16)defaultValue);
        }

        public Int32 ToInt32(Int32 defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Int32 ToInt32()
        {
            return ToNumeric(GetTypeDefault<Int32>());
        }
        public Int32 ToInt32(object defaultValue)
        {
            return ToInt32((Int32)defaultValue);
        }
        public Int64 ToInt64(Int64 defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Int64 ToInt64()
        {
            return ToNumeric(GetTypeDefault<Int64>());
        }
        /// <summary>
        /// E.g. ToInt64((object)5) throws, because the literal 5 is boxed as Int32, not Int64.
        /// </summary>
        public Int64 ToInt64(object defaultValue)
        {
            return ToInt64((Int64)defaultValue);
        }
        public Single ToSingle(Single defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Single ToSingle()
        {
            return ToNumeric(GetTypeDefault<Single>());
        }
        public Single ToSingle(object defaultValue)
        {
            return ToSingle((Single)defaultValue);
        }
        public Double ToDouble(Double defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Double ToDouble()
        {
            return ToNumeric(GetTypeDefault<Double>());
        }
        public Double ToDouble(object defaultValue)
        {
            return ToDouble((Double)defaultValue);
        }
        public Decimal ToDecimal(Decimal defaultValue)
        {
            return ToNumeric(defaultValue);
        }
        public Decimal ToDecimal()
        {
            return ToNumeric(GetTypeDefault<Decimal>());
        }
        public Decimal ToDecimal(object defaultValue)
        {
            return ToDecimal((Decimal)defaultValue);
        }
        #endregion

        #region ToDateTime
        /// <summary>
        /// Strings are parsed with DateTime.TryParse in the current culture and Int64 values are
        /// read as ticks; other numeric types, such as Int32, keep the default and count as
        /// failures.
        /// </summary>
        public System.DateTime ToDateTime(System.DateTime defaultValue)
        {
            if (_Value is System.DateTime)
            {
                return (System.DateTime)_Value;
            }
            else
            {
                Type targetType = typeof(System.DateTime);

                if (LastConversionType == targetType && LastConversionSuccess)
                    return (System.DateTime)this.LastConversionGet<System.DateTime>();
                else
                {
                    // already try conversion

                    // Conversion
                    System.DateTime result = defaultValue;
                    bool convSuccess = false;

                    if (IsNullType) { }
                    else if (ValueType == typeof(System.String))
                    {
                        System.DateTime parsed;
                        convSuccess = DateTime.TryParse((string)Value, out parsed);
                        if (convSuccess)
                            result = parsed;
                    }
                    else if (ValueType == typeof(Int64))
                    {
                        // The DateTime constructor throws for negative or too-large tick counts,
                        // and that exception reaches the caller because this path has no try.
                        result = new System.DateTime((Int64)Value);

                        convSuccess = true;
                    }

                    LastConversionSet(convSuccess, result, targetType);
                    return result;
                }
            }
        }
        public System.DateTime ToDateTime()
        {
            return ToDateTime(GetTypeDefault<DateTime>());
        }
        /// <summary>
        /// Unboxes the default, so it has to be a boxed DateTime.
        /// </summary>
        public System.DateTime ToDateTime(object defaultValue)
        {
            return ToDateTime((DateTime)defaultValue);
        }
        #endregion



        public static T ConvertTo<T>(object o)
        {
            return (T)ConvertTo(o, typeof(T));
        }
        /// <summary>
        /// A value already of the target type is returned as is, strings become Guids through the
        /// constructor, and all other listed targets go through System.Convert, which uses the
        /// current culture for text; null input and unlisted targets throw.
        /// </summary>
        public static object ConvertTo(object o, System.Type T)
        {
            object result = null;
            if (o == null) throw new Exception("Conversion from Null-Value not possible.");

            if (T == o.GetType()) result = o;

            else if (T == typeof(System.Guid) && o is string) result = new System.Guid((string)o);

            else if (T == typeof(string)) result = Convert.ToString(o);

            else if (T == typeof(bool)) result = Convert.ToBoolean(o);

            else if (T == typeof(byte)) result = Convert.ToByte(o);
            else if (T == typeof(Int16)) result = Convert.ToInt16(o);
            else if (T == typeof(Int32)) result = Convert.ToInt32(o);
            else if (T == typeof(Int64)) result = Convert.ToInt64(o);

            else if (T == typeof(double)) result = Convert.ToDouble(o);
            else if (T == typeof(float)) result = Convert.ToSingle(o);
            else if (T == typeof(decimal)) result = Convert.ToDecimal(o);

            else if (T == typeof(System.DateTime)) result = Convert.ToDateTime(o);

            else
                throw new Exception(
                    String.Format("Conversion from '{0}' to '{1}' not implemented.",
                        o.GetType().Name, T.Name)
                    );

            return result;
        }


        #region String2INTORDOUBLE
        /// <summary>
        /// Skips any leading characters that are neither digits nor '-', takes one '-' as the sign,
        /// and then reads digits up to the first non-digit; e.g. "EUR 1.234" gives 1, and "x-12y3"
        /// gives -12.
        /// </summary>
        public static long String2Int64(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;

            int len = str.Length;
            int i = 0;
            long ans = 0;

            // Skip leading spaces/non-digits
            while (i < len && (str[i] < '0' || str[i] > '9') && str[i] != '-') i++;

            // Deal with a sign
            bool negFlag = false;
            if (str[i] == '-')
            {
                negFlag = true;
                i++;
            }

            // Main loop
            while (i < len && (str[i] <= '9' && !(str[i] < '0'))) ans = ans * 10 + (str[i++] - '0');

            // Apply sign and return
            return negFlag ? ans * -1 : ans;
        }

        /// <summary>
        /// A comma alone marks the decimal separator; otherwise it is a point, e.g. "3,75" and
        /// "3.75" both give 3.75, while text containing both, such as "1.234,5", gives 0.
        /// </summary>
        public static decimal String2Decimal(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            decimal ret = 0;

            try
            {
                bool hasPoint = false; // test for different decimal seperator
                bool hasComma = false;
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == '.') hasPoint = true;
                    else if (str[i] == ',') hasComma = true;
                }
                char dSep = '.';
                if (hasComma)
                {
                    // Logging of this rejected mix of separators happens only when dolog is set;
                    // the caller just sees 0.
                    if (hasPoint) { if (dolog) { ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType); log.Error("Error, conversion not possible ',.' Problem for '" + str + "'"); } return 0; }
                    dSep = ',';
                }

                int len = str.Length;
                int sPos = 0;
                long i1 = 0; decimal i2, i3;
                bool neg = false;
                while (sPos < len && (str[sPos] < '0' || str[sPos] > '9') && str[sPos] != '-' && str[sPos] != dSep) sPos++;
                if (str[sPos] == '-') { neg = true; sPos++; } // Negative?
                while (sPos < len && (str[sPos] <= '9' && !(str[sPos] < '0'))) i1 = i1 * 10 + (str[sPos++] - '0');
                // The integer part is read into a long before the fraction is added.
                ret = neg ? i1 * -1 : i1;
                if (sPos < len && str[sPos] == dSep)
                {
                    sPos++;
                    i3 = 1;
                    i2 = 0;
                    while (sPos < len && (str[sPos] <= '9' && !(str[sPos] < '0')))
                    {
                        i2 = i2 * 10 + (str[sPos] - '0');
                        // i3 grows by a factor of 10 for each fraction digit, so "2,25" gives i2 =
                        // 25 and i3 = 100, making 2 + 0.25 = 2.25; the counters are decimal, so
                        // long fractions fit too.
                        i3 *= 10;
                        sPos++;
                    };
                    // The fraction takes the sign of the number, e.g. "-2.5" gives -2 - 0.5 =
                    // -2.5.
                    ret = neg ? ret - (decimal)i2 / (decimal)i3 : ret + (decimal)i2 / (decimal)i3;
                }
            }
            catch (Exception Ex)
            {
                // Any exception in the parse gives 0, and its text is logged only when dolog is
                // set.
                if (dolog)
                {
                    ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                    log.Error("Error, Returning 0, Details:\r\n" + Zenriren.Basic.Func.GetExceptionText(Ex));
                }
                ret = 0;
            }

            return ret;
        }

        /// <summary>
        /// Same separator rules and parsing steps as String2Decimal, but all arithmetic is done in
        /// double, so long fractions are subject to binary rounding.
        /// </summary>
        public static double String2Double(string str)
        {
            if (string.IsNullOrEmpty(str)) return 0;
            double ret = 0;

            try
            {
                bool hasPoint = false; // test for different decimal seperator
                bool hasComma = false;
                for (int i = 0; i < str.Length; i++)
                {
                    if (str[i] == '.') hasPoint = true;
                    else if (str[i] == ',') hasComma = true;
                }
                char dSep = '.';
                if (hasComma)
                {
                    if (hasPoint) { if (dolog) { ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType); log.Error("Error, conversion not possible ',.' Problem for '" + str + "'"); } return 0; }
                    dSep = ',';
                }

                int len = str.Length;
                int sPos = 0;
                long i1 = 0; double i2, i3;
                bool neg = false;
                while (sPos < len && (str[sPos] < '0' || str[sPos] > '9') && str[sPos] != '-' && str[sPos] != dSep) sPos++;
                if (str[sPos] == '-') { neg = true; sPos++; } // Negative?
                while (sPos < len && (str[sPos] <= '9' && !(str[sPos] < '0'))) i1 = i1 * 10 + (str[sPos++] - '0');
                // Integral part read as a long, then widened to double.
                ret = neg ? i1 * -1 : i1;
                if (sPos < len && str[sPos] == dSep)
                {
                    sPos++;
                    i3 = 1;
                    i2 = 0;
                    while (sPos < len && (str[sPos] <= '9' && !(str[sPos] < '0')))
                    {
                        i2 = i2 * 10 + (str[sPos] - '0');
                        i3 *= 10;
                        sPos++;
                    };
                    ret = neg ? ret - (double)i2 / (double)i3 : ret + (double)i2 / (double)i3;
                }
            }
            catch (Exception Ex)
            {
                if (dolog)
                {
                    ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
                    log.Error("Error, Returning 0, Details:\r\n" + Zenriren.Basic.Func.GetExceptionText(Ex));
                }
                ret = 0;
            }

            return ret;
        }
        #endregion


        #region Status-Info / Test function

        /// <summary>
        /// Builds a three-line report on the raw type, the detected type, its flags, the type
        /// default and the conversion record; reading ValueType may compute the type cache, but
        /// conversions are not touched.
        /// </summary>
        public static string Test_GetStatus(FrVal v)
        {
            string res = "";

            string type = "NULL";
            if (!v.IsNull) type = v._Value.GetType().Name;

            string value = "";
            // For a null value ToString throws and is caught here, so the text stays empty.
            try
            {
                value = v.Value.ToString();
            }
            catch { }

            string ConvResStr = "NULL";
            if (v.LastConversionResult != null)
                ConvResStr = v.LastConversionResult.ToString();

            string ConvType = "NULL";
            if (v.LastConversionType != null)
                ConvType = v.LastConversionType.Name;

            res += string.Format("Status FrVal Type:'{0}', ToString:'{1}' » ValueType:'{2}'",
                type, value, v.ValueType.Name);
            res += "\r\n";
            res += string.Format("  IsNull/NullType:{0}/{1}, IsNum/Dec:{2}/{3}, IsSup:{4}",
                v.IsNull, v.IsNullType, v.IsNumeric, v.IsNumericDecimal, v.IsTypeOk);
            res += "\r\n";
            res += string.Format("  DefaultValue:'{0}', LastConv- Suc:{1}, Type:'{2}', Res:'{3}'",
                GetTypeDefault(v.ValueType),
                v.LastConversionSuccess.ToString(), ConvType, ConvResStr);


            return res;
        }
        /// <summary>
        /// Runs Get for each listed type and adds the status after each one, so every line shows
        /// the conversion record as that conversion left it. DataRow is unsupported, so its Get
        /// call throws and its line shows the exception text.
        /// </summary>
        public static string Test_AllConversion(FrVal v)
        {
            string res = "ALL Conversions: \r\n";

            Type[] allTypes = { 
                    typeof(System.Guid),
                    typeof(System.String),
                    typeof(System.Boolean),
                    typeof(System.Byte),
                    typeof(System.Int16),
                    typeof(System.Int32),
                    typeof(System.Int64),
                    typeof(System.Double),
                    typeof(System.Single),
                    typeof(System.Decimal),
                    typeof(System.DateTime),
                    typeof(System.DBNull),
                    typeof(UnknownType),
                    typeof(System.Data.DataRow)
                };

            foreach (Type type in allTypes)
            {
                res += type.Name + "='";
                try
                {
                    object conv = v.Get(type);
                    res += conv.ToString() + "' » " + Test_GetStatus(v);
                }
                catch (Exception ex)
                {
                    res += Zenriren.Basic.Func.GetExceptionText(ex, false);
                }
                res += "'\r\n";
            }

            return res;
        }
        #endregion

        #region Equatable
        /// <summary>
        /// Two unsupported values of different runtime types share ValueType UnknownType and are
        /// then compared with object.Equals.
        /// </summary>
        public bool Equals(FrVal other)
        {
            if (other == null || this.ValueType != other.ValueType) return false;

            // _Value can be null here, since a null value has ValueType DBNull and both sides pass
            // the type check; two nulls are equal.
            return object.Equals(_Value, other._Value);
        }

        public override int GetHashCode()
        {
            // The hash comes only from the wrapped value, so values that Equals treats as
            // different types may still share a hash; a null _Value gives 0.
            return _Value == null ? 0 : _Value.GetHashCode();
        }


        /// <summary>
        /// A null other gives -1, so null sorts after any value; different types are ordered by
        /// type name, e.g. DateTime before Int32.
        /// </summary>
        public int CompareTo(FrVal other)
        {
            ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            if (other == null) return -1;
            if (this.ValueType != other.ValueType)
            {
                return this.ValueType.Name.CompareTo(other.ValueType.Name);
            }
            if (this.ValueType == typeof(UnknownType))
            {
                return 0; // Unknowns are same type
            }
            if (this.ValueType == typeof(DBNull))
            {
                return 0; // DBNulls are same type
            }
            // Both values have the same type here, so their own CompareTo decides, e.g. strings by
            // current-culture order and Guids by their bytes.
            IComparable thisComp = (IComparable)this._Value;
            IComparable otherComp = (IComparable)other._Value;
            return thisComp.CompareTo(otherComp);
        }


        #endregion

        #region (De)Serialize
        /// <summary>
        /// Writes "MemberName=text" using the FrValueType member named like the runtime type, e.g.
        /// a boxed Int32 42 gives "Int32=42" if such a member exists; the text comes from the
        /// value's ToString in the current culture.
        /// </summary>
        public static string SerializeToString(Object o)
        {
            string objType = GetFrValueType(o.GetType()).ToString();
            return objType + "=" + o.ToString();
        }
        public static object DeserializeFromString(string str)
        {
            // Split at the first '=' only, so a value whose text contains '=' comes back whole;
            // input without '=' throws.
            string[] t = str.Split(new char[] { '=' }, 2);
            // The text is wrapped as a string, so Get converts it with the string paths above,
            // e.g. "Int32=42" gives 42 through String2Int64, and "Double=2,5" gives 2.5 through
            // String2Decimal.
            FrVal v = new FrVal(t[1]);
            FrValueType frtype = FrVal.GetFrValueType(t[0]);
            return v.Get(FrVal.GetValueType(frtype));
        }
        #endregion
    }

    /// <summary>
    /// Marker type: ValueType reports it for values whose type is not supported, and Get with it as
    /// target just returns the default.
    /// </summary>
    public class UnknownType
    {
        // Class marks missing type Conversion
        public string value = "UnknownType";
    }
}
