/*
 * Holds one connection: the indices of the sending and receiving elements with their port numbers,
 * which Set assigns together. It also holds the strings written for its Connection element, its
 * Property variables, and a CellDataGetter listing which of the sender's cells it takes.
 */
using System;

namespace SCFConverter
{
	/// <summary>
	/// One connection from a send port of element _sid to a receive port of element _rid.
	/// </summary>
	class Connection
	{
		public int _sid=0;
		public int _sportid=0;
		public int _rid=0;
		public int _rportid=0;

		public string ID;
		public string From;
		public string To;
		public string FactoryID;
		public string Name;
		public string InterpolateType;
		public string TranInfo;
		public string SendElementOutPatternID;
		public string ReceiveElementInPatternID;

		/// <summary>
		/// Null until a caller assigns an array. AddProperty writes at _numProperty without growing
		/// it, so the array needs a slot for every call made.
		/// </summary>
		public VariableKey[] Property;
		public int _numProperty=0;
		public CellDataGetter _CellDataGetter=new CellDataGetter();

		public void Set(int aSid,int aSportid,int aRid,int aRportid){
			_sid=aSid;
			_sportid=aSportid;
			_rid=aRid;
			_rportid=aRportid;
		}

		public void AddProperty(string aKey,string aName,string aDataType,string aValue){
			Property[_numProperty]=new VariableKey(aKey,aName,aDataType,aValue);
			_numProperty++;
		}
	}

	/// <summary>
	/// Which cells of the sender's data a connection takes.
	/// </summary>
	class CellDataGetter
	{
		public CellDataIndex[] CellIndex=new CellDataIndex[0];
		public int NumCellIndex=0;
		public CellDataIndex[] CellData=new CellDataIndex[0];
		public int NumCellData=0;

		public void MakeCellIndex(int aNum){
			CellIndex=makeIndex(aNum);
			NumCellIndex=aNum;
		}

		public void MakeCellData(int aNum){
			CellData=makeIndex(aNum);
			NumCellData=aNum;
		}

		/// <summary>
		/// Each call returns fresh entries numbered by position, so aNum 3 gives Order 0, 1, 2,
		/// each with Value 0. Calling MakeCellIndex or MakeCellData again discards the earlier
		/// entries.
		/// </summary>
		private static CellDataIndex[] makeIndex(int aNum){
			CellDataIndex[] index=new CellDataIndex[aNum];
			for(int i=0;i<aNum;i++){
				index[i]=new CellDataIndex();
				index[i].Order=i;
			}
			return index;
		}
	}

	class CellDataIndex
	{
		public int Order=0;
		public int Value=0;
	}
}
