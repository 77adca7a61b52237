using System;
using Zenriren.Basic;

namespace Zenriren.FrData {
	/// <summary>
	/// Beschreibt generisch ein Objekt, vorwiegend für die Parametrisierung eines FrParaStatements
	/// </summary>
	public class FrObject {
		
		/// <summary>
		/// Name des Objektes, hauptsächlich Parametername wie @name
		/// </summary>
		public string Name { get; set; }
		/// <summary>
		/// Private Variable mit dem echten Wert des Objekts, im späteren Einsatz 
		/// bei ADO z.B. das result Statement eines Queries
		/// </summary>
		private object _realValue { get; set; }
		private string _ValueString { get; set; }
		/// <summary>
		/// Gibt den Wert des Objektes als string oder setzt den Wert.
		/// Der Wert weist den Typ des Objektes automatisch zu soweit möglich
		/// </summary>
		public string ValueString {
			get {
				// An empty backing string is normalised here, so callers never receive null even
				// before any value was set.
				if (string.IsNullOrEmpty(_ValueString)) _ValueString = "";
				return _ValueString;
			}
			set {
				// Setting text also converts it to the current ValueType and stores the typed
				// value; the stored text is the converted value written back as a string, not the
				// raw input.
				_ValueString = GetTyped_New_ValueString(value);
			}
		}
		private string _ValueType { get; set; }
		/// <summary>
		/// Gibt den Typ des Objektes als Typname oder setzt den Typ
		/// </summary>
		public string ValueType {
			get {
				// With no type set, the object is treated as a string.
				if (string.IsNullOrEmpty(_ValueType)) _ValueType = typeof(string).Name;
				return _ValueType;
			}
			set {
				_ValueType = value;
				// Changing the type reconverts the existing text under the new type, so the typed
				// value follows the type change.
				_ValueString = GetTyped_New_ValueString(_ValueString);
			}
		}
		/// <summary>
		/// Gibt den echten Value des Objektes mit konvertiertem Typ zurück
		/// </summary>
		/// <returns></returns>
		public object Get_Value() { return _realValue; }
		private string GetTyped_New_ValueString(string valueString) {
			// Side effect: this refreshes the typed value as well as returning the normalised
			// text.
			_realValue = GetTypedValue(valueString);
			FrVal val = new FrVal(_realValue);
			return val.Get<string>();
		}
		private object GetTypedValue(string valueString) {
			Type typ = FrVal.GetValueType_ByName(ValueType);
			FrVal val = new FrVal(valueString);
			return val.Get(typ);
		}

		public FrObject() { }
		public FrObject(object o) { InitObj(o); }
		public FrObject(string _Name, object o) {
			this.Name = _Name;
			InitObj(o);
		}
		/// <summary>
		/// Type and text are both derived from the passed value, so an object built this way keeps
		/// the type of its value rather than defaulting to string.
		/// </summary>
		private void InitObj(object o) {
			_realValue = o;
			FrVal val = new FrVal(o);
			_ValueType = val.ValueType.Name;
			_ValueString = val.Get<string>();
		}
		public string ToString() {
			string name = "";
			if (!string.IsNullOrEmpty(Name)) name = Name + "=";
			return name + "(" + ValueType + ") '" + ValueString + "'";
		}
		public FrObject Clone() {
			FrObject ret = new FrObject();
			// The typed value is shared by reference with the clone, not deep-copied.
			ret._realValue = _realValue;
			ret._ValueString = _ValueString;
			ret._ValueType = _ValueType;
			if (Name != null) ret.Name = Name;
			return ret;
		}

		/// <summary>
		/// Erzeugt ein Editableobjekt zum Objekt
		/// </summary>
		/// <returns></returns>
		public EditProp Get_EditProp() {
			return new EditProp(this);
		}

		/// <summary>
		/// Ein zur editablegrid verwendbarer Datentyp
		/// </summary>
		public class EditProp {
			/// <summary>
			/// Edits through this wrapper change the wrapped FrObject directly; it holds no copy.
			/// </summary>
			private FrObject para1 { get; set; }
			public string Name {
				get { return para1.Name; }
				set {
					para1.Name = value;
					propertiesChanged();
				}
			}
			public string Value {
				get { return para1.ValueString; }
				set {
					para1.ValueString = value;
					propertiesChanged();
				}
			}
			public FrValueType DataType {
				get { return FrVal.GetFrValueType(para1.ValueType); }
				set {
					// The enum member name is used as the type name that FrVal resolves.
					para1.ValueType = value.ToString();
					propertiesChanged();
				}
			}
			
			public event Zenriren.Basic.PpEventHandler PropertiesChanged;
			private void propertiesChanged() {
				if (PropertiesChanged != null) PropertiesChanged(new System.EventArgs());
			}

			public EditProp(FrObject _para) {
				para1 = _para;
			}
		}

    }
}
