using System;

namespace SCFConverter
{
	/// <summary>
	/// One property or initial value of an element or a connection, written as a Variable.
	/// </summary>
	class VariableKey
	{
		public string Key;
		public string Name;
		public string DataType;
		public string Value;

		public VariableKey(string aKey,string aName,string aDataType,string aValue){
			Key=aKey;
			Name=aName;
			DataType=aDataType;
			Value=aValue;
		}
	}
}
