/*
 * Names of the elements and attributes of the system definition XML, kept as constants. The tests
 * query the written file with the same literal names, such as CalElement, ElementName, Variable,
 * Key and Connection, so a changed value here no longer matches their queries.
 */
using System;

namespace SCFConverter
{
	/// <summary>
	/// Element and attribute names of the system definition XML.
	/// </summary>
	class McDefine
	{
		public const string xml_MAINSYSTEM="MainSystem";
		public const string xml_ID="ID";
		public const string xml_PROPERTY="Property";
		public const string xml_DATAFUSIONTIMING="DataFusionTiming";
		public const string xml_TIMESTEP="TimeStep";
		public const string xml_COMPONENT="Component";
		public const string xml_CALELEMENT="CalElement";
		public const string xml_MODEL="Model";
		public const string xml_FACTORYID="FactoryID";
		public const string xml_KIND="Kind";
		public const string xml_X="X";
		public const string xml_Y="Y";
		public const string xml_ROTATION="Rotation";
		public const string xml_Width="Width";
		public const string xml_Height="Height";
		public const string xml_ElementName="ElementName";
		public const string xml_VARIABLE="Variable";
		public const string xml_KEY="Key";
		public const string xml_NAME="Name";
		public const string xml_DATATYPE="DataType";
		public const string xml_VALUE="Value";
		public const string xml_INITIAL_SET="InitialSet";
		/// <summary>
		/// The tests' queries expect SendPort and ReceivePort elements, each with an ID, inside a
		/// Port element of a CalElement.
		/// </summary>
		public const string xml_PORT="Port";
		public const string xml_RECEIVE_PORT="ReceivePort";
		public const string xml_SEND_PORT="SendPort";
		public const string xml_DIRECTION="Direction";
		public const string xml_WIRING="Wiring";
		/// <summary>
		/// From and To hold the ID of a send port and of a receive port. The tests find a
		/// connection's two elements by matching these IDs.
		/// </summary>
		public const string xml_CONNECTION="Connection";
		public const string xml_FROM="From";
		public const string xml_TO="To";
		public const string xml_TRANINFO="TranInfo";
		public const string xml_INTERPOLATETYPE="InterpolateType";
	}
}
