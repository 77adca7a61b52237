using System;
using log4net;
using Zenriren.Basic;

using System.ComponentModel;

namespace Zenriren.FrData
{
	/// <summary>
	/// Exposes one column of a row as a bindable property, so a grid can show FrDataGridView_Row
	/// objects by column name.
	/// </summary>
	public class FrDataGridView_ColumnDescriptor : PropertyDescriptor
	{
		private readonly Type _propertyType;

		public FrDataGridView_ColumnDescriptor (FrColumn col)
			: base(col.ColumnName, new Attribute[0])
		{
			this._propertyType=col.DataType();
		}
		
		public FrDataGridView_ColumnDescriptor (string name, Type type, Attribute[] attrs)
			: base(name, attrs)
		{
			this._propertyType=type;
		}

		public override object GetValue(object component)
		{
			// The component must be a FrDataGridView_Row; any other type throws an
			// InvalidCastException.
			return ((FrDataGridView_Row)component).row[this.Name];
		}

		public override void SetValue(object component, object value)
		{
			((FrDataGridView_Row)component).row[this.Name] = value;
		}

		public override bool IsReadOnly
		{ get { return false; } }

		public override Type PropertyType
		{ get { return _propertyType; } }

		public override Type ComponentType
		{
			get { return typeof(FrDataGridView_Row); }
		}
		public override void ResetValue(object component)
		{throw new NotSupportedException();}
		public override bool CanResetValue(object component)
		{return false;}
		public override bool ShouldSerializeValue(object component)
		{return false;}
	}
}
