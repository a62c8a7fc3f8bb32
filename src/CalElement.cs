using System;

namespace SCFConverter
{
	/// <summary>
	/// One element of the system: an input port, a component or an output port. readScfFile sets
	/// its names and ports, the .pmt/.ist readers its texts, settingAllModel its model and
	/// setElementPosition its place.
	/// </summary>
	class CalElement
	{
		public string _ClassName="";
		public string _ObjectName="";
		public int _ObjectNumber=0;
		// 0 component, 1 input port, 2 output port
		public int _kind=0;
		public string _Type="";
		// The rest of the component line, and the texts of the element's .pmt and .ist blocks.
		public string _Option="";
		public string _Parameter="";
		public string _InitialSet="";

		public string ID;
		public string ElementName;
		public string Model;
		public string FactoryID;
		public string ShapeKind;
		public int X=0;
		public int Y=0;
		public int Rotation=0;
		public int Width=0;
		public int Height=0;

		// settingAllModel allocates Property and InitialSet with room for what it adds.
		public VariableKey[] Property;
		public int _numProperty=0;
		public VariableKey[] InitialSet;
		public int _numInitialSet=0;

		public Port[] SendPort=new Port[0];
		public int _numSendPort=0;
		public Port[] ReceivePort=new Port[0];
		public int _numReceivePort=0;

		public void Set(string aClassName,string aObjectName,int aObjectNumber){
			_ClassName=aClassName;
			_ObjectName=aObjectName;
			_ObjectNumber=aObjectNumber;
		}

		public bool isSameObject(string aObjectName,string aClassName,int aObjectNumber){
			return _ObjectName.Equals(aObjectName) && _ClassName.Equals(aClassName) && _ObjectNumber==aObjectNumber;
		}

		public void AddProperty(string aKey,string aName,string aDataType,string aValue){
			Property[_numProperty]=new VariableKey(aKey,aName,aDataType,aValue);
			_numProperty++;
		}

		public void AddInitialSet(string aKey,string aName,string aDataType,string aValue){
			InitialSet[_numInitialSet]=new VariableKey(aKey,aName,aDataType,aValue);
			_numInitialSet++;
		}

		/// <summary>
		/// Adds a new send port for one connection and returns its index.
		/// </summary>
		public int AddSendPort(string aPortName,int aPortNum,int aConnectElement){
			Array.Resize(ref SendPort,_numSendPort+1);
			SendPort[_numSendPort]=new Port(aPortName,aPortNum,aConnectElement);
			return _numSendPort++;
		}

		/// <summary>
		/// Adds a new receive port for one connection and returns its index.
		/// </summary>
		public int AddReceivePort(string aPortName,int aPortNum,int aConnectElement){
			Array.Resize(ref ReceivePort,_numReceivePort+1);
			ReceivePort[_numReceivePort]=new Port(aPortName,aPortNum,aConnectElement);
			return _numReceivePort++;
		}
	}

	/// <summary>
	/// One end of a connection: the port's name and number in the structure file and the index of
	/// the element at the other end.
	/// </summary>
	class Port
	{
		public string _PortName;
		public int _PortNum;
		public int _ConnectElement;
		public string ID;
		public int Direction=0;

		public Port(string aPortName,int aPortNum,int aConnectElement){
			_PortName=aPortName;
			_PortNum=aPortNum;
			_ConnectElement=aConnectElement;
		}
	}
}
