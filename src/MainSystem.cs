/*
 * Converts a structure file, a parameter file and an initial-state file into one XML system
 * description of calculation elements, ports and connections. Main works out the paths and the
 * time origin, then calls readScfFile, readParameterFile, readInitialStateFile, settingAllModel,
 * setElementPosition and writeXML in that order. These six methods share the static fields below.
 * readScfFile creates the element and connection arrays and the section-to-element index, and the
 * two readers attach raw text to the matching elements. settingAllModel turns class names and that
 * text into models, properties and port IDs, setElementPosition places the elements on a grid, and
 * writeXML serialises the result.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Xml;
using System.Text;

namespace SCFConverter
{
	/// <summary>
	/// Holds the whole conversion as static methods over static state, so one run handles one
	/// project and each step depends on the fields filled by the steps before it.
	/// </summary>
	class MainSystem
	{
		/// <summary>
		/// readScfFile sets both counters to 0 before reading anything, and settingAllModel and
		/// writeXML loop to these counts rather than to the array lengths.
		/// </summary>
		private static int _numElement=1;
		private static int _numConnection=1;
		/// <summary>
		/// Elements are stored in creation order: input ports first, then components, then output
		/// ports. The kind code on each (1, 0 or 2) tells them apart later.
		/// </summary>
		private static CalElement[] _elements;
		/// <summary>
		/// Connections are stored in the order they appear in the file, and their indices become
		/// the numbers inside the generated connection and port IDs.
		/// </summary>
		private static Connection[] _Connection;
		/// <summary>
		/// Both values are written as attributes of the system property element, and Main assigns
		/// them before settingAllModel runs.
		/// </summary>
		private static string _DataFusionTiming="";
		private static int _TimeStep=0;
		/// <summary>
		/// These are section counts from the structure file header (numportClass[1], [0] and [4]).
		/// setElementPosition walks the _scfid rows with them.
		/// </summary>
		private static int _numComponent=0;
		private static int _numInput=0;
		private static int _numOutput=0;
		/// <summary>
		/// Filled in readScfFile and read by setElementPosition to find input ports, components and
		/// output ports by their section index.
		/// </summary>
		private static int[,] _scfid;

		/// <summary>
		/// The system ID is built from _date in settingAllModel and written as the root element's
		/// ID attribute.
		/// </summary>
		private static string _ID;
		/// <summary>
		/// Run timestamp from getDate, appended to the system ID and to every element, port and
		/// connection ID.
		/// </summary>
		private static string _date;
		/// <summary>
		/// Its year, month and day fill the origin properties of the file input and file output
		/// elements.
		/// </summary>
		private static DateTime _timeorigin;

		/// <summary>
		/// Maps a class name to a numeric kind: 1 for Lreservoir, 2 for Kinem, 3 shared by three
		/// classes, 10 and 11 for the two file inputs, 20 for file output, and -1 for any other
		/// name, Diver included. The match is exact and case-sensitive.
		/// </summary>
		private static int getClassKind(string aClassName){
			if(aClassName.Equals("Lreservoir")) return 1;
			if(aClassName.Equals("Kinem")) return 2;
			if(aClassName.Equals("KsEdgeFc2dEvp")) return 3;
			if(aClassName.Equals("Adder")) return 3;
			if(aClassName.Equals("Wtake")) return 3;
			if(aClassName.Equals("I_file")) return 10;
			if(aClassName.Equals("I_file_matrix")) return 11;
			if(aClassName.Equals("O_file")) return 20;
			return -1;
		}

		/// <summary>
		/// Formats the current local time as a two-digit year, month and day, a dash, then hours,
		/// minutes and seconds. At 14:05:09 the part after the dash is 140509.
		/// </summary>
		private static string getDate(){
    			DateTime dt = DateTime.Now;
    			string format = "yyMMdd-HHmmss";
    			String str = dt.ToString(format);

    			return str;
		}

		/// <summary>
		/// Reads two dimensions from the line returned after skipWhites. That line must split into
		/// exactly three tokens, and the second and third become dim1 and dim2, so 'dim: 40 30'
		/// yields 40 and 30. Any other token count, a non-integer value or an open failure returns
		/// false. If dim1 parses but dim2 does not, dim1 has already changed.
		/// </summary>
		private static bool readDimensionFileHeader(string aDataFile,ref int dim1,ref int dim2)
		{
			string[] words=new string[64];
			OhStreamReader inp=null;

  			try {
                		inp=new OhStreamReader(aDataFile,true);
            	} catch (Exception e) {
                		Console.WriteLine(e.StackTrace);
                		return false;
            	}

			try{
				inp.skipWhites();
				string buf=inp.ReadLine();
				// Splitting on spaces and colons with empty entries removed means extra spacing
				// does not change the token count.
				words=buf.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);

				if(words.Length == 3){
					dim1 = int.Parse(words[1]);
					dim2 = int.Parse(words[2]);
				}
				else{
					return false;
				}
			} catch (Exception e) {
                		Console.WriteLine(e.StackTrace);
                		return false;
            	}
			return true;
		}

		/// <summary>
		/// Parses the structure file into _elements, _Connection and _scfid. The header is five
		/// counts, and the sections follow as [InputPorts], [Components], an optional [Iterators],
		/// [OutputPorts], a skipped block and [ConnectPorts]. In the input, component and output
		/// sections, each entry's leading number must equal its position, otherwise the method
		/// returns false. Any parse error prints a stack trace and returns false, keeping whatever
		/// elements were already created.
		/// </summary>
		private static bool readScfFile(string aScfFile){
			string word;
			string classname="";
			string modelname="";
			string objname="";
			string type="";
			string option="";
			int ID=0;

			_numElement=0;
			_numConnection=0;

			int i,j,k;
			int[] numportClass=new int[5];
			int objid;
			int numPart=0;

			OhStreamReader inp=null;

  			try {
                		inp=new OhStreamReader(aScfFile,true);
            	} catch (Exception e) {
                		Console.WriteLine(e.StackTrace);
                		return false;
            	}

			//文字列の並びに従って・・
			//入力ポート，部品，条件ポート，出力ポート，ポート間接続（まとめて），
			//Elementを割り当てていく．
			//入力，部品，条件，出力それぞれの ID を _scfid に近いながら，同時に _Elementに
			//を割り当てていく．_scfid は 要素間接続の値設定に利用するk=j0+j_scfid[1,numclass]
			//_scfid[0,i)部品数を初期値として合計を行う．

			try {
				// The five counts are, in order, input ports, components, iterators, a fourth
				// class whose entries are only skipped, and output ports, matching how the
				// sections below consume them.
				numportClass[0] = int.Parse(inp.readWord());
				numportClass[1] = int.Parse(inp.readWord());
				numportClass[2] = int.Parse(inp.readWord());
				numportClass[3] = int.Parse(inp.readWord());
				numportClass[4] = int.Parse(inp.readWord());
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}
			_numComponent = numportClass[1];
			_numInput = numportClass[0];
			_numOutput= numportClass[4];

			// numPart is the sum of all five counts. A header of 2 3 0 0 1 gives 6: elements 0–1
			// are input ports, 2–4 components and 5 the output port, and _Connection is sized 12.
			for(i=0;i<numportClass.Length;i++){
				numPart+=numportClass[i];
			}

			// _scfid maps a section-local index to an _elements index. Row 0 holds components, row
			// 1 input ports and row 2 output ports. numPart also counts numportClass[2] and
			// [3], so the arrays have room beyond the elements actually created.
			_scfid     =new int[5,numPart];
			_elements  =new CalElement[numPart];
			// Room is reserved for two connections per counted part. The connection loop grows
			// the array when a file holds more.
			_Connection=new Connection[numPart*2];
			_numElement=0;

			//0-入力ポートの情報更新
			try{
				inp.skipWhites();
				word=inp.readWord();
				// Each input-port entry is index, model name, object name, type. The type is read
				// but not stored, Set receives 0 as its number, and the element gets kind 1.
				if(word.Equals("[InputPorts]")){
					for(j=0;j<numportClass[0];j++){
						objid=int.Parse(inp.readWord());
						if(objid!=j){
							Console.WriteLine(aScfFile+": Error Parts-"+j+" [InputPorts] section");
							return false;
						}
						modelname=inp.readWord();
						objname=inp.readWord();
						type=inp.readWord();
						_scfid[1,j]=_numElement;
						_elements[_numElement]=new CalElement();
						_elements[_numElement].Set(modelname,objname,0);
						_elements[_numElement]._kind=1;
						_numElement++;
					}
				}
				else{
					Console.WriteLine(aScfFile+": no [InputPorts] section");
					return false;
				}
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}

			//1-部品の情報の更新

			try{
				inp.skipWhites();
				word=inp.readWord();
				if(word.Equals("[Components]"))
				{
					// Each component entry is index, model name, integer number and object name,
					// followed by whatever ReadLine returns. That text is kept whole in _Option,
					// from which Diver later takes a token.
					for(j=0;j<numportClass[1];j++){
						objid=int.Parse(inp.readWord());
						if(objid!=j)
						{
							Console.WriteLine(aScfFile+": Error Parts-"+j+" [Components] section");
							return false;
						}
						modelname=inp.readWord();
						ID=int.Parse(inp.readWord());
						objname=inp.readWord();
						option=inp.ReadLine();
						_scfid[0,j]=_numElement;
						_elements[_numElement]=new CalElement();
						_elements[_numElement].Set(modelname,objname,ID);
						_elements[_numElement]._kind=0;
						_elements[_numElement]._Option=option;
						_numElement++;
					}
				}
				else{
					Console.WriteLine(aScfFile+": no [Components] section");
					return false;
				}
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}


			//2-条件ポートの情報ここでは何もしない．return
			try{
				inp.skipWhites();
				word=inp.readWord();
				// Iterator entries are read only so the reader can advance past them; nothing is
				// stored. If this header is missing, the word read here is kept for the output
				// port section.
				if(word.Equals("[Iterators]"))
				{
					for(j=0;j<numportClass[2];j++){
						objid=int.Parse(inp.readWord());
						modelname=inp.readWord();
						ID=int.Parse(inp.readWord());
						objname=inp.readWord();
					}
				}
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}


			//3-出力ポートの情報更新
			try{
				inp.skipWhites();
				// After an iterator block the reader is past its entries, so the next word is
				// fetched and tested as the output-section header.
				if(word.Equals("[Iterators]")) word=inp.readWord();
				if(word.Equals("[OutputPorts]"))
				{
					// Each output-port entry is index, model name, a number that is read and
					// dropped, object name, type. Unlike input ports, the type is stored in _Type,
					// and the element gets kind 2.
					for(j=0;j<numportClass[4];j++){
						objid=int.Parse(inp.readWord());
						if(objid!=j)
						{
							Console.WriteLine(aScfFile+": Error Parts-"+j+" [OutputPorts] section");
							return false;
						}

						modelname=inp.readWord();
						int modelid=int.Parse(inp.readWord());
						objname=inp.readWord();
						type=inp.readWord();
						_scfid[2,j]=_numElement;
						_elements[_numElement]=new CalElement();
						_elements[_numElement].Set(modelname,objname,0);
						_elements[_numElement]._Type=type;
						_elements[_numElement]._kind=2;
						_numElement++;
					}
				}
				else{
					Console.WriteLine(aScfFile+": no [OutputPorts] section");
					return false;
				}
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}

			//4-[ConnectPorts] に来るまでスキップ
			try{
				// One word past the output-port entries is read and discarded before the scan
				// below starts at the following word.
				inp.skipWhites();
				word=inp.readWord();
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}

			//5-ポート接続の更新
			_numConnection=0;
			try{
				inp.skipWhites();
				word=inp.readWord();
				// The fourth class's entries, if any, stand before [ConnectPorts] and are skipped.
				while(!word.Equals("") && !word.Equals("[ConnectPorts]")){
					word=inp.readWord();
				}
				if(word.Equals("[ConnectPorts]"))
				{
					string sportname=null;
					string rportname=null;
					int sportid=0;
					int rportid=0;
					// Each connection is a sender descriptor followed by a receiver descriptor,
					// both led by a letter. Sender 'r n' is input port n, with port name "input"
					// and number 0. Sender 'c n name num' is the named port of component n.
					while(true)
                			{
						int sid=0;
						int rid=0;
                        			int sportindex;
                        			int rportindex;

						inp.skipWhites();
						type=inp.readWord();
						sportindex=0;
						rportindex=0;

						// Only the first character of the word is tested, so any word starting
						// with z ends the list.
						if(type[0]=='z'){//ループブレーク
							break;
						}
						else if(type[0]=='r'){
							sid=_scfid[1,int.Parse(inp.readWord())];
							sportname="input";
							sportid=0;
							if(sid>=numPart){
								Console.WriteLine(aScfFile+": Illegal input port number: r "+sid);
							}
						}
						else if(type[0]=='c'){
							sid=_scfid[0,int.Parse(inp.readWord())];
							sportname=inp.readWord();
							sportid=int.Parse(inp.readWord());
							if(sid>=numPart){
								Console.WriteLine(aScfFile+": Illegal element number: c "+sid);
							}
						}
						inp.skipWhites();
						type=inp.readWord();
						// The receiver is either 'c' (a component port) or 's' (output port n,
						// named "output", port 0). Any other letter leaves rid and both port indices
						// at 0, and the connection is still recorded.
						switch(type[0]){
						case 'c':
							rid=_scfid[0,int.Parse(inp.readWord())];
							rportname=inp.readWord();
							rportid=int.Parse(inp.readWord());
							if(rid>=numPart){
								Console.WriteLine(aScfFile+": Illegal element number: c "+rid);
							}
							// The indices of the two new ports are stored in the connection, and
							// settingAllModel reads them back as _sportid and _rportid.
							sportindex=_elements[sid].AddSendPort(sportname,sportid,rid);
							rportindex=_elements[rid].AddReceivePort(rportname,rportid,sid);
							break;
						case 's':
							rid=_scfid[2,int.Parse(inp.readWord())];
							if(rid>=numPart){
								Console.WriteLine(aScfFile+": Illegal output port number: s "+rid);
							}
							sportindex=_elements[sid].AddSendPort(sportname,sportid,rid);
							rportindex=_elements[rid].AddReceivePort("output",0,sid);
							break;
						}

						// Once the preallocated room is used up, the array grows by one slot for
						// each extra connection.
						if(_numConnection==_Connection.Length) Array.Resize(ref _Connection,_numConnection+1);
						_Connection[_numConnection]=new Connection();
						// sid and rid are already _elements indices translated through _scfid, so
						// the later steps never need the section numbers.
						_Connection[_numConnection].Set(sid,sportindex,rid,rportindex);
						_numConnection++;
					}
				}else{
					Console.WriteLine(aScfFile+": no [ConnectPorts] section");
					return false;
				}
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			} finally {
				inp.Close();
			}

			return true;
		}

		/// <summary>
		/// Gives every element its model, factory, shape, properties and initial state from its
		/// class name and the raw text attached by the two readers. It then gives each connection
		/// its IDs, transfer info, patterns and cell index from the classes at its two ends. _date
		/// and _timeorigin must be set first. Returns false only when the matrix-input prompt fails
		/// twice; an index or parse error in a class branch throws out of the method.
		/// </summary>
		private static bool settingAllModel(){
			int i,j;
			int sid,rid;
			int sportid,rportid;
			string[] sa;

			_ID="Unity-OHYMOS-"+_date;

			//各要素の自動設定
			for(i=0;i<_numElement;i++){
				//汎用的な設定
				_elements[i].Rotation=0;
				// Every element gets the same 20×10 size and zero rotation, and setElementPosition
				// uses the same 20 and 10 as sizex and sizey for output-port offsets.
				_elements[i].Width=20;
				_elements[i].Height=10;
				// The ID is e, the element index, a dash and _date. ElementName joins the class
				// name in parentheses, the object name and the object number.
				_elements[i].ID="e"+(i)+"-"+_date;
				_elements[i].ElementName="("+_elements[i]._ClassName+")"+_elements[i]._ObjectName+"-"+_elements[i]._ObjectNumber;

				//モデル毎の設定
				if(_elements[i]._ClassName.Equals("I_file")){
					_elements[i].Model="NormeVikHydrologyFileInputBasic";
					_elements[i].FactoryID="NormeVikHydrologyTool.Fctry";
					_elements[i].ShapeKind="Input";
					// Each branch sizes its Property array with room for the properties it adds
					// next, and writeXML emits the first _numProperty entries.
					_elements[i].Property=new VariableKey[5];
					_elements[i].AddProperty("m_csReadFileNameWithPath","入力ファイル名","STRING",_elements[i]._ObjectName);
					_elements[i].AddProperty("m_dMarginTime","計算時刻より先まで送信する時間(sec)","LONG","600");
					_elements[i].AddProperty("m_lOriginYear","入力基準年(1970～)","LONG",_timeorigin.Year.ToString());
					_elements[i].AddProperty("m_lOriginMonth","入力基準月(1～12)","LONG",_timeorigin.Month.ToString());
					_elements[i].AddProperty("m_lOriginDay","入力基準日(1～31)","LONG",_timeorigin.Day.ToString());
				}
				else if(_elements[i]._ClassName.Equals("I_file_matrix")){
					_elements[i].Model="NormeVikHydrologyFileInputMatrix";
					_elements[i].FactoryID="NormeVikHydrologyTool.Fctry";
					_elements[i].ShapeKind="Input";
					_elements[i].Property=new VariableKey[5];
					_elements[i].AddProperty("m_csReadFileNameWithPath","入力ファイル名","STRING",_elements[i]._ObjectName);
					_elements[i].AddProperty("m_dMarginTime","計算時刻より先まで送信する時間(sec)","LONG","3600");
					_elements[i].AddProperty("m_lOriginYear","入力基準年(1970～)","LONG",_timeorigin.Year.ToString());
					_elements[i].AddProperty("m_lOriginMonth","入力基準月(1～12)","LONG",_timeorigin.Month.ToString());
					_elements[i].AddProperty("m_lOriginDay","入力基準日(1～31)","LONG",_timeorigin.Day.ToString());

					//入力ファイルのヘッダーから取得できない
					//入力が必要
					Console.WriteLine("Please Input 'I_file_matrix:"+_elements[i]._ObjectName+"' Data X Y length.");
					// The matrix dimensions come from the console as two numbers separated by
					// spaces or commas, with one retry. The raw line is kept in _Option and split
					// again later to fill Dim1 and Dim2 on every connection this element sends on.
					// A second bad answer returns false at once, so the remaining elements stay
					// unset.
					string buffer=Console.ReadLine();
					string [] words=buffer.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);

					if(words.Length ==2){
						_elements[i]._Option=buffer;
					}
					else{
						Console.WriteLine("Please Input 'I_file_matrix:"+_elements[i]._ObjectName+"' Data X Y length.");
						buffer=Console.ReadLine();
						words=buffer.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);
						if(words.Length == 2){
							_elements[i]._Option=buffer;
						}else{
							return false;
						}
					}

				}
				else if(_elements[i]._ClassName.Equals("O_file")){
					_elements[i].Model="NormeVikHydrologyFileOutputBasic";
					_elements[i].FactoryID="NormeVikHydrologyTool.Fctry";
					_elements[i].ShapeKind="Output";
					_elements[i].Property=new VariableKey[6];
					_elements[i].AddProperty("m_csOutFileNameWithPath","出力ファイル名（パス付き）","STRING",_elements[i]._ObjectName);
					_elements[i].AddProperty("m_lOutDataIdx","出力するセル内データ位置（０相対）","LONG","0");
					_elements[i].AddProperty("m_csOutTimeRange","データ出力の時間間隔（単位：秒）（0にするとデータをすべて出力）","LONG","600");
					_elements[i].AddProperty("m_lOriginYear","出力基準年(1970～)","LONG",_timeorigin.Year.ToString());
					_elements[i].AddProperty("m_lOriginMonth","出力基準月(1～12)","LONG",_timeorigin.Month.ToString());
					_elements[i].AddProperty("m_lOriginDay","出力基準日(1～31)","LONG",_timeorigin.Day.ToString());
				}
				else if(_elements[i]._ClassName.Equals("Lreservoir")){
					_elements[i].Model="NormeVikHydrologyLinearReservoirModel";
					_elements[i].FactoryID="NormeVikHydrologyModel.Fctry";
					_elements[i].ShapeKind="Lane";
					// The Lreservoir parameter text holds K first and then the time step, e.g.
					// "0.001 60" gives m_k=0.001 and TIME_STEP=60. The initial state uses token 1
					// as the storage, 0 when the element has no initial-state block.
					sa=_elements[i]._Parameter.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].Property=new VariableKey[2];
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE",sa[1]);
					_elements[i].AddProperty("m_k","貯留量に対する流出係数 K [1/sec]","DOUBLE",sa[0]);

					sa=_elements[i]._InitialSet.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].InitialSet=new VariableKey[1];
					_elements[i].AddInitialSet("m_storage","初期貯留量(m3)","DOUBLE",sa.Length > 1 ? sa[1] : "0");
				}
				else if(_elements[i]._ClassName.Equals("Kinem")){
					_elements[i].Model="NormeVikHydrologyKinematicWaveModel";
					_elements[i].FactoryID="NormeVikHydrologyModel.Fctry";
					_elements[i].ShapeKind="Lane";

					// Kinem parameter tokens are 0 length, 1 width, 2 slope, 3 roughness, 4
					// division count D, 5 time step and 6 theta. They are followed by D+1 mK
					// values starting at token 7 and D+1 mZ values straight after. With D=2, mK
					// uses tokens 7–9 and mZ tokens 10–12, so 13 tokens are needed. The 7+2(D+1)
					// properties must fit the 150 slots, which allows D up to 70.
					_elements[i].Property=new VariableKey[150];
					sa=_elements[i]._Parameter.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE",sa[5]);
					_elements[i].AddProperty("mL","河道長 (m)","DOUBLE",sa[0]);
					_elements[i].AddProperty("mB","河道幅 (m)","DOUBLE",sa[1]);
					_elements[i].AddProperty("mG","河道勾配 (tangent の値)","DOUBLE",sa[2]);
					_elements[i].AddProperty("mMan","マニングの粗度係数 (m-s)","DOUBLE",sa[3]);
					_elements[i].AddProperty("mDiv","区間分割数 (-)","LONG",sa[4]);
					_elements[i].AddProperty("mTheta","差分重み係数 (-)","DOUBLE",sa[6]);

					int divnum=int.Parse(sa[4]);
					string divstr=sa[4];
					for(j=0;j<divnum+1;j++){
						_elements[i].AddProperty("mK-"+j, "mK-"+j, "DOUBLE",sa[7+j]);
					}
					for(j=0;j<divnum+1;j++){
						_elements[i].AddProperty("mZ-"+j, "mZ-"+j, "DOUBLE",sa[7+j+divnum+1]);
					}

					// With an initial-state block, token 1 is its own division count D', and the
					// mQc values start at token D'+3; D'=2 reads tokens 5, 6 and 7. Without a
					// block, D from the parameters is used and every mQc is 0. In both cases the
					// 1+(D+1) entries must fit the 60 slots.
					sa=_elements[i]._InitialSet.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);

					if(sa.Length > 1){
						_elements[i].InitialSet=new VariableKey[60];
						_elements[i].AddInitialSet("mDiv_temp","区間分割数 (-)","LONG",sa[1]);
						divnum=int.Parse(sa[1]);
						for(j=0;j<divnum+1;j++){
							_elements[i].AddInitialSet("mQc-"+j, "mQc-"+j, "DOUBLE",sa[2+j+divnum+1]);
						}
					}else{
						_elements[i].InitialSet=new VariableKey[60];

	        				//Translaterが間違っているのでここで配列の数を初期条件に入れる．
						_elements[i].AddInitialSet("mDiv_temp","区間分割数 (-)","LONG",divstr);
						for(j=0;j<divnum+1;j++){
							_elements[i].AddInitialSet("mQc-"+j, "mQc-"+j, "DOUBLE","0");
						}
					}
				}
				else if(_elements[i]._ClassName.Equals("KsEdgeFc2dEvp")){
					_elements[i].Model="NormeVikHydrologyKinematicEdgeModel";
					_elements[i].FactoryID="NormeVikHydrologyModel.Fctry";
					_elements[i].ShapeKind="Basin";
					_elements[i].Property=new VariableKey[10];

					// KsEdgeFc2dEvp parameters are the time step, two file names, the rainfall
					// grid origin X/Y and the spacing dx/dy, in that order. The initial state
					// takes its file name from token 1, none when the element has no block.
					sa=_elements[i]._Parameter.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE",sa[0]);
					_elements[i].AddProperty("m_s1file","EdgeConnectionファイル名","STRING",sa[1]);
					_elements[i].AddProperty("m_s2file","透水係数が書かれたファイル名","STRING",sa[2]);
					_elements[i].AddProperty("m_xorig","2次元降雨データの原点座標-X (m)","DOUBLE",sa[3]);
					_elements[i].AddProperty("m_yorig","2次元降雨データの原点座標-Y (m)","DOUBLE",sa[4]);
					_elements[i].AddProperty("m_dx","2次元降雨データの空間間隔-X (m)","DOUBLE",sa[5]);
					_elements[i].AddProperty("m_dy","2次元降雨データの空間間隔-Y (m)","DOUBLE",sa[6]);

					sa=_elements[i]._InitialSet.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].InitialSet=new VariableKey[3];
					_elements[i].AddInitialSet("m_edgeDisFileName","エッジの上下端の流量が書かれたファイル名","STRING",sa.Length > 1 ? sa[1] : "");
				}
				else if(_elements[i]._ClassName.Equals("Wtake")){
					_elements[i].Model="NormeVikHydrologyDivisionPoint";
					_elements[i].FactoryID="NormeVikHydrologyTool.Fctry";
					_elements[i].ShapeKind="Lane";
					// Wtake takes m_dB from token 0 and the time step from token 1 of its
					// parameter text, while the slope and the upper limit are fixed at 0.
					sa=_elements[i]._Parameter.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].Property=new VariableKey[4];
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE",sa[1]);
					_elements[i].AddProperty("m_dA","分割係数：傾きA（Y = A*X + B）","DOUBLE","0");
					_elements[i].AddProperty("m_dB","分割係数：切片B（Y = A*X + B）","DOUBLE",sa[0]);
					_elements[i].AddProperty("m_dYMax","分割値：Yの上限値（0にすると上限なし）","DOUBLE","0");
				}
				else if(_elements[i]._ClassName.Equals("Adder")){
					_elements[i].Model="NormeVikHydrologyJointPoint";
					_elements[i].FactoryID="NormeVikHydrologyTool.Fctry";
					_elements[i].ShapeKind="Lane";

					_elements[i].Property=new VariableKey[2];
					// Adder reads no text, and both of its properties are constants.
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE","60");
					_elements[i].AddProperty("m_dStepTime","データを集合する間隔(sec)","DOUBLE","60");
				}
				else if(_elements[i]._ClassName.Equals("Diver")){
					_elements[i].Model="NormeVikHydrologyDivisionPoint";
					_elements[i].FactoryID="NormeVikHydrologyTool.Fctry";
					_elements[i].ShapeKind="Lane";

					// Diver reads the component-line remainder in _Option, not the parameter text,
					// and uses its token 3 as m_dA. m_dB and the upper limit stay 0.
					sa=_elements[i]._Option.Split(new char[]{' ',':'},StringSplitOptions.RemoveEmptyEntries);
					_elements[i].Property=new VariableKey[4];
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE","60");
					_elements[i].AddProperty("m_dA","分割係数：傾きA（Y = A*X + B）","DOUBLE",sa[3]);
					_elements[i].AddProperty("m_dB","分割係数：切片B（Y = A*X + B）","DOUBLE","0");
					_elements[i].AddProperty("m_dYMax","分割値：Yの上限値（0にすると上限なし）","DOUBLE","0");
				}
				else{
					// Any other class name prints a notice and falls back to a dam model with
					// fixed limits of 9999 and a zero initial outflow.
					Console.WriteLine("["+_elements[i]._ClassName+"] is not registered.");
					Console.WriteLine("["+_elements[i]._ClassName+"] is exchanged to [SimpleDam].");
					Console.WriteLine();
					_elements[i].Model="NormeVikHydrologySimpleDamModel";
					_elements[i].FactoryID="NormeVikHydrologyModel.Fctry";
					_elements[i].ShapeKind="Lane";
					_elements[i].Property=new VariableKey[3];
					_elements[i].AddProperty("TIME_STEP","タイムステップ（秒）","DOUBLE","60");
					//ダム諸元がわからないため
					_elements[i].AddProperty("mQflood","貯留を行う洪水流量[m3/sec]","DOUBLE","9999");
					_elements[i].AddProperty("mQmaxChangeRate","一時間あたりの最大増加流量[(m3/sec)/hour]","DOUBLE","9999");

					_elements[i].InitialSet=new VariableKey[1];
					_elements[i].AddInitialSet("m_outflow","初期流量(m3/sec)","DOUBLE","0");
				}
			}
			//接続の設定
			for(i=0;i<_numConnection;i++){
				// Port IDs combine s or r, the connection index, the port name, the port number
				// and _date. The sending side faces 90 and the receiving side 270. From and To
				// copy these IDs, so the port IDs must be set before From and To.
				_Connection[i].ID="c"+i+"-OHYMOS-"+_date;
				sid=_Connection[i]._sid;
				sportid=_Connection[i]._sportid;
				rid=_Connection[i]._rid;
				rportid=_Connection[i]._rportid;
				_elements[sid].SendPort[sportid].ID="s"+i+"-OHYMOS-"+_elements[sid].SendPort[sportid]._PortName+_elements[sid].SendPort[sportid]._PortNum+"-"+_date;
				_elements[sid].SendPort[sportid].Direction=90;
				_elements[rid].ReceivePort[rportid].ID="r"+i+"-OHYMOS-"+_elements[rid].ReceivePort[rportid]._PortName+_elements[rid].ReceivePort[rportid]._PortNum+"-"+_date;
				_elements[rid].ReceivePort[rportid].Direction=270;
				_Connection[i].From=_elements[sid].SendPort[sportid].ID;
				_Connection[i].To=_elements[rid].ReceivePort[rportid].ID;
				_Connection[i].FactoryID="McSystemModelFactory";
				_Connection[i].Name="";
				_Connection[i].InterpolateType="LINEAR";

				_Connection[i].Property=new VariableKey[3];
				_Connection[i].AddProperty("MaxRecordDataNum","最大レコード数","LONG","96");

				// Each connection gets one cell index and two cell-data entries. The sender's
				// class sets CellIndex[0].Value below, to 0 in every branch except the
				// KsEdgeFc2dEvp port names.
				_Connection[i]._CellDataGetter.MakeCellIndex(1);
				_Connection[i]._CellDataGetter.MakeCellData(2);

				// The sender's class selects the transfer info and the output pattern. File inputs
				// use ANY or ANY2D, the model classes use BottomOut, and Diver and Wtake switch to
				// SecondOut for their second port.
				if(_elements[sid]._ClassName.Equals("I_file")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					_Connection[i].SendElementOutPatternID="ANY";
					_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
				}
				else if(_elements[sid]._ClassName.Equals("I_file_matrix")){
					_Connection[i].TranInfo="McTimeSeriesD2CellArrayTranInfo";
					// The pair the user typed for this matrix input becomes Dim1 and Dim2, so
					// '40,30' gives 40 and 30. These fill the two slots left after
					// MaxRecordDataNum.
					sa=_elements[sid]._Option.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);
					_Connection[i].AddProperty("Dim1","セル配列数（第１配列）","LONG",sa[0]);
					_Connection[i].AddProperty("Dim2","セル配列数（第２配列）","LONG",sa[1]);
					_Connection[i].SendElementOutPatternID="ANY2D";
					_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
				}
				else if(_elements[sid]._ClassName.Equals("Lreservoir")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					_Connection[i].SendElementOutPatternID="BottomOut";
					_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
				}
				else if(_elements[sid]._ClassName.Equals("Kinem")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					_Connection[i].SendElementOutPatternID="BottomOut";
					_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
				}
				else if(_elements[sid]._ClassName.Equals("KsEdgeFc2dEvp")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					_Connection[i].SendElementOutPatternID="BottomOut";
					//ポート調整
					//降雨入力
					if(_elements[sid].SendPort[sportid]._PortName=="sp"){
						_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
					}
					else if(_elements[sid].SendPort[sportid]._PortName=="spSarea"){//流域面積
						_Connection[i]._CellDataGetter.CellIndex[0].Value=1;
					}
					else if(_elements[sid].SendPort[sportid]._PortName=="spStorage"){//流域貯留量
						_Connection[i]._CellDataGetter.CellIndex[0].Value=2;
					}
					else if(_elements[sid].SendPort[sportid]._PortName=="spEvp"){//流域蒸発量
						_Connection[i]._CellDataGetter.CellIndex[0].Value=3;
					}
				}
				else if(_elements[sid]._ClassName.Equals("Adder")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					_Connection[i].SendElementOutPatternID="ANY";
					_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
				}
				else if(_elements[sid]._ClassName.Equals("Diver")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					// Diver picks its pattern by port number (0 versus any other), whereas Wtake
					// below picks by port name.
					if(_elements[sid].SendPort[sportid]._PortNum==0){
						_Connection[i].SendElementOutPatternID="BottomOut";
						_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
					}
					else{
						_Connection[i].SendElementOutPatternID="SecondOut";
						_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
					}
				}
				else if(_elements[sid]._ClassName.Equals("Wtake")){
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					if(_elements[sid].SendPort[sportid]._PortName=="sp"){
						_Connection[i].SendElementOutPatternID="BottomOut";
						_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
					}
					else{
						_Connection[i].SendElementOutPatternID="SecondOut";
						_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
					}
				}
				else{
					//ここにこないはず
					_Connection[i].TranInfo="McTimeSeriesSingleCellTranInfo";
					_Connection[i].SendElementOutPatternID="BottomOut";
					_Connection[i]._CellDataGetter.CellIndex[0].Value=0;
				}

				//ポート調整
				//受信側設定
				if(_elements[rid]._ClassName.Equals("O_file")){
					_Connection[i].ReceiveElementInPatternID="ANY";
				}
				else if(_elements[rid]._ClassName.Equals("Lreservoir")){
					_Connection[i].ReceiveElementInPatternID="TopIn";
				}
				else if(_elements[rid]._ClassName.Equals("Kinem")){
					if(_elements[rid].ReceivePort[rportid]._PortName=="rpu"){
						_Connection[i].ReceiveElementInPatternID="TopIn";
					}
					else if(_elements[rid].ReceivePort[rportid]._PortName=="rpl"){
						_Connection[i].ReceiveElementInPatternID="Lateral";
					}
				}
				else if(_elements[rid]._ClassName.Equals("KsEdgeFc2dEvp")){
					if(_elements[rid].ReceivePort[rportid]._PortName=="rp"){
						_Connection[i].ReceiveElementInPatternID="RainData2D";
					}
					else if(_elements[rid].ReceivePort[rportid]._PortName=="evp"){
						_Connection[i].ReceiveElementInPatternID="EvpData2D";
					}
				}
				else if(_elements[rid]._ClassName.Equals("Adder")){
					_Connection[i].ReceiveElementInPatternID="毎秒データ";
				}
				else if(_elements[rid]._ClassName.Equals("Wtake")){
					_Connection[i].ReceiveElementInPatternID="TopIn";
				}
				else if(_elements[rid]._ClassName.Equals("Diver")){
					//Weir には接続できない．
					_Connection[i].ReceiveElementInPatternID="TopIn";
				}
				else{
					_Connection[i].ReceiveElementInPatternID="TopIn";
				}
			}

			return true;
		}

		/// <summary>
		/// Attaches parameter text to elements. The first three words are read and dropped. If the
		/// next word is not '{', nothing else is read and the method still returns true. Inside the
		/// braces, a header line 'class name number' selects an element through isSameObject, and
		/// every other line is appended, with a trailing space, to the current block's text. That
		/// text is stored in _Parameter when the next header or a lone '}' arrives.
		/// </summary>
		private static bool readParameterFile(string aParameterFile){
			string word;
			string name;
			string classname;
			int ID;
			string temp;
			int target;
			string[] words=new string[3];

			OhStreamReader inp=null;
  			try {
                		inp=new OhStreamReader(aParameterFile,true);
            	} catch (Exception e) {
                		Console.WriteLine(e.StackTrace);
                		return false;
            	}

			try {
				inp.skipWhites();
				words[0] = inp.readWord();
				words[1] = inp.readWord();
				words[2] = inp.readWord();
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				inp.Close();
				return false;
			}

			try{
                		inp.skipWhites();
                		word=inp.readWord();
                		if(word.Equals("{")){
					bool IDExist;
					int num;
					temp="";
					target=-1;

					while(true){
						inp.skipWhites();
						//各行を取って来る．ただし，次へスキップされる．
						word=inp.ReadLine();
						// The line is split on spaces and commas only to classify it; the raw line
						// is what gets stored.
						string [] sa=word.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);

						if(sa.Length > 0){
							classname=sa[0];

							//ループの終端
							if(sa.Length==1 && classname.Equals("}")){
								// A lone '}' flushes the last block. For the lines 'Lreservoir res
								// 3', '0.001 60', '}', the matching element's _Parameter becomes
								// '0.001 60 '.
								if(target >= 0){
									_elements[target]._Parameter=temp;
								}
								break;
							}

							IDExist=false;
							//指定形式かどうかチェック．
							//変数 "(str) ","(str) ","(int)"
							if(sa.Length==3){
								// A header needs exactly three tokens, the first two non-numeric
								// and the third an integer. 'Kinem river 4' is a header, while
								// '0.001 60 1' is data because its first token is numeric.
								IDExist=true;
								if(int.TryParse(sa[0],System.Globalization.NumberStyles.Any,
										    System.Globalization.NumberFormatInfo.InvariantInfo,
										    out num)){
									IDExist=false;
								}
								if(int.TryParse(sa[1],System.Globalization.NumberStyles.Any,
										    System.Globalization.NumberFormatInfo.InvariantInfo,
										    out num)){
									IDExist=false;
								}
								if(!int.TryParse(sa[2],System.Globalization.NumberStyles.Any,
										      System.Globalization.NumberFormatInfo.InvariantInfo,
										      out num)){
									IDExist=false;
								}
							}
							if(IDExist){
								//validation
								if(target >= 0){
									_elements[target]._Parameter=temp;
								}
								name=sa[1];
								ID=int.Parse(sa[2]);
								target=-1;
								temp="";
								// A header matching no element leaves target at -1, so the lines that
								// follow are collected but then dropped.
								for(int i=0;i<_numElement;i++){
									if(_elements[i].isSameObject(name,classname,ID)){
										target=i;
										break;
									}
								}
							}else{
								//一時記憶
								temp = temp +word+" ";
							}
						}
					}
				}
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			} finally {
				inp.Close();
			}

			return true;
		}

		/// <summary>
		/// Lays elements out in columns 120 apart by connection depth and rows 30 apart, using the
		/// port links recorded by readScfFile. Input ports sit at X 0, components fed by them form
		/// the first column, and each further hop pushes a component one column right. Y positions
		/// are then set for input ports, first-column components and deeper components, and output
		/// ports are placed beside their senders. Any exception returns false with no message and
		/// keeps the positions set so far.
		/// </summary>
		private static bool setElementPosition(){
			try{
				int i;
				int j,k,l;
				int count;
				int level;
				int btmnum=0;
				int spacex=120;
				int spacey=30;
				int sizex=20;
				int sizey=10;
				int[] btmOutElement;
				count=0;
				for(i=0;i<_numInput;i++){
					l=_scfid[1,i];
					_elements[l].X=0;
					for(j=0;j<_elements[l]._numSendPort;j++){
						k=_elements[l].SendPort[j]._ConnectElement;
						// A component fed by an input moves to the first column and gets Y -1, the
						// marker later used to pick it for row placement. count grows once per
						// such component, because one already at 120 fails the test.
						if(_elements[k]._kind==0 && _elements[k].X<spacex){
							_elements[k].X=spacex;
							_elements[k].Y=-1;
							count++;
						}
					}

				}
				bool fin;
				// Pass i pushes the component receivers of column i to column i+1 or further and
				// marks them -1. When a pass moves nothing the loop breaks, leaving i as the
				// deepest column reached.
				for(i=1;i<=(_numComponent-count);i++){
					fin=true;
					for(j=0;j<_numComponent;j++){
						k=_scfid[0,j];
						if(_elements[k].X == i*spacex){
							for(l=0;l<_elements[k]._numSendPort;l++){
								int m;
								m=_elements[k].SendPort[l]._ConnectElement;

								if(_elements[m]._kind==0){
									if(_elements[m].X<(i+1)*spacex){
										_elements[m].X=(i+1)*spacex;
										_elements[m].Y=-1;
										fin=false;
									}
								}
							}
						}
					}
					if(fin)break;
				}

				// Working back from column i-1 to column 2, each component moves to
				// max·level/(level+1), where max is the farthest X among its component receivers
				// and at least one column further on. A level-2 component feeding X 480 moves to
				// 320, while one feeding 360 stays at 240.
				for(level=i-1;level>1;level--){
					for(j=0;j<_numComponent;j++){
						k=_scfid[0,j];
						if(_elements[k].X == level*spacex){
							int max=(level+1)*spacex;
							for(l=0;l<_elements[k]._numSendPort;l++){
								int m;
								m=_elements[k].SendPort[l]._ConnectElement;

								if(_elements[m]._kind==0){
									if(_elements[m].X>max){
										max=_elements[m].X;
									}
								}
							}
							_elements[k].X=max*(level)/(level+1);
						}
					}
				}

				// Holds the first-column components in the order their rows are assigned below.
				btmOutElement=new int[count];

				for(j=0;j<_numComponent;j++){
					k=_scfid[0,j];
					if(i>1 && _elements[k].X == spacex*i){
						// The last column, when it lies past the first, is centred vertically:
						// count·30/2, e.g. 4 first-column components give Y=60.
						_elements[k].Y=count*spacey/2;
					}
				}
				//入力部品
				for(j=0;j<_numInput;j++){
					// Input ports are spread evenly from 0 to count·30. With 4 first-column
					// components and 3 inputs they get 0, 60 and 120; a single input sits at
					// count·30/2.
					k=_scfid[1,j];
					if(_numInput>1){
						_elements[k].Y = count*spacey*j/(_numInput-1);
					}
					else{
						_elements[k].Y = count*spacey/2;
					}
					for(l=0;l<_elements[k]._numSendPort;l++){
						int m;
						m=_elements[k].SendPort[l]._ConnectElement;
						// The first time an input reaches a component still marked -1, that
						// component takes the next 30-spaced row and is recorded in btmOutElement.
						if(_elements[m]._kind==0 && _elements[m].Y==-1){
							_elements[m].Y=spacey*btmnum;
							btmOutElement[btmnum]=m;
							btmnum++;
						}
					}
				}

				//出力以外の一番底を探す．
				int[] maxSendElement = new int[_numElement];

				//Yの高さを求めておく．
				for(j=0;j<i;j++){
					for(k=0;k<_numElement;k++){
						maxSendElement[k]=0;
						for(l=0;l<_elements[k]._numReceivePort;l++){
							int m;
							m=_elements[k].ReceivePort[l]._ConnectElement;
							if(_elements[m]._kind==0){
								maxSendElement[k]+=maxSendElement[m];
							}
							else if(_elements[m]._kind==1){
								maxSendElement[k]=1;
								break;
							}
						}
					}
				}

				//横持ち
				for(l=i;l>2;l--){
					for(k=0;k<_numComponent;k++){
						int m;
						m=_scfid[0,k];

						if(_elements[m].X>= l*spacex && _elements[m].X<(l+1)*spacex){
							int y=spacey*maxSendElement[m];
							int my=_elements[m].Y-y/2;
							for(int kk=0;kk<_elements[m]._numReceivePort;kk++){
								int mm;
								mm=_elements[m].ReceivePort[kk]._ConnectElement;
								if(_elements[mm]._kind==0){
									if(_elements[mm].X!=spacex){
										_elements[mm].Y=my+y*maxSendElement[mm]/maxSendElement[m]/2;
										my+=y*maxSendElement[mm]/maxSendElement[m];
									}
								}
							}
						}
					}
				}

				// For each first-column component, the mean Y and X of its component receivers are
				// stored at slot Y/30, the same slot it holds in btmOutElement. A component
				// without such receivers leaves its slot at 0.
				int[] meanY=new int[count];
				double[] meanX=new double[count];
				for(i=0;i<_numComponent;i++){
					k=_scfid[0,i];
					int sumY=0;
					double sumX=0;
					int numReceiver=0;
					if(_elements[k].X == spacex){
						for(j=0;j<_elements[k]._numSendPort;j++){
							l=_elements[k].SendPort[j]._ConnectElement;
							if(_elements[l]._kind==0){
								sumY+=_elements[l].Y;
								sumX+=_elements[l].X;
								numReceiver++;
							}
						}
						if(numReceiver!=0){
							//counts of the index
							meanY[_elements[k].Y/spacey]=sumY/numReceiver;
							meanX[_elements[k].Y/spacey]=sumX/numReceiver;
						}
					}
				}

				//yの順序を付け替える．
				//大きさが同じ場合，xが小さい方を先にする．
				for(k=0;k<count-1;k++){
					for(i=0;i<count-1;i++){
						if(meanY[i]>meanY[i+1]){
							int t=meanY[i+1];
							meanY[i+1]=meanY[i];
							meanY[i]=t;
							double st=meanX[i+1];
							meanX[i+1]=meanX[i];
							meanX[i]=st;
							t=btmOutElement[i+1];
							btmOutElement[i+1]=btmOutElement[i];
							btmOutElement[i]=t;
						}
						else if(meanY[i]==meanY[i+1]){
							if(i<meanY[i]){
								if(meanX[i]<meanX[i+1]){
									int t=meanY[i+1];
									meanY[i+1]=meanY[i];
									meanY[i]=t;
									double st=meanX[i+1];
									meanX[i+1]=meanX[i];
									meanX[i]=st;
									t=btmOutElement[i+1];
									btmOutElement[i+1]=btmOutElement[i];
									btmOutElement[i]=t;
								}
							}
							else{
								if(meanX[i]>meanX[i+1]){
									int t=meanY[i+1];
									meanY[i+1]=meanY[i];
									meanY[i]=t;
									double st=meanX[i+1];
									meanX[i+1]=meanX[i];
									meanX[i]=st;
									t=btmOutElement[i+1];
									btmOutElement[i+1]=btmOutElement[i];
									btmOutElement[i]=t;
								}
							}
						}
					}
				}
				// First-column components are given rows again in sorted order, so one whose
				// receivers sit lower moves lower.
				for(k=0;k<count;k++){
					_elements[btmOutElement[k]].Y=k*spacey;
				}

				//底への配線（いらない）
				double lines=0;
				for(i=0;i<_numComponent;i++){
					for(j=0;j<_elements[i]._numSendPort;j++){
						k=_elements[i].SendPort[j]._ConnectElement;
						if(_elements[k]._kind==0){
							lines+=Math.Pow(_elements[i].Y-_elements[k].Y,2);
						}
					}

					for(j=0;j<_elements[i]._numReceivePort;j++){
						k=_elements[i].ReceivePort[j]._ConnectElement;
						lines+=Math.Pow(_elements[i].Y-_elements[k].Y,2);
					}
				}

				//出力の位置をXKm下にしていする
				int[] outnum=new int[_numElement];
				for(i=0;i<_numOutput;i++){
					k=_scfid[2,i];
					for(j=0;j<_elements[k]._numReceivePort;j++){
						l=_elements[k].ReceivePort[j]._ConnectElement;
						if(_elements[l]._kind==0){
							_elements[k].X=_elements[l].X+sizex/2+8*outnum[l];
							_elements[k].Y=_elements[l].Y+sizey+2*outnum[l];
							outnum[l]=outnum[l]+1;
						}
					}
				}
			} catch(Exception e) {
				return false;
			}
			return true;
		}
		/// <summary>
		/// Uses the same block format as readParameterFile, except that four leading words are
		/// dropped and each block's text goes to _InitialSet. settingAllModel then reads token 1 as
		/// the first value, so a block holding 'storage 500' gives an Lreservoir an initial storage
		/// of 500.
		/// </summary>
		private static bool readInitialStateFile(string aInitialStateFile){
			string word;
			string name;
			string classname;
			int ID;
			string temp;
			int target;
			string[] words=new string[4];

			OhStreamReader inp=null;
  			try {
                		inp=new OhStreamReader(aInitialStateFile,true);
            	} catch (Exception e) {
                		Console.WriteLine(e.StackTrace);
                		return false;
            	}

			try {
				inp.skipWhites();
				words[0] = inp.readWord();
				words[1] = inp.readWord();
				words[2] = inp.readWord();
				words[3] = inp.readWord();
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				inp.Close();
				return false;
			}

			try{
				inp.skipWhites();
				word=inp.readWord();
				// Without an opening brace nothing is assigned, and the method returns true.
				if(word.Equals("{")){
					bool IDExist;
					int num;
					temp="";
					target=-1;

					while(true){
						inp.skipWhites();
						//各行を取って来る．ただし，次へスキップされる．
						word=inp.ReadLine();
						string [] sa=word.Split(new char[]{' ',','},StringSplitOptions.RemoveEmptyEntries);

						if(sa.Length > 0){
							classname=sa[0];

							//ループの終端
							if(sa.Length==1 && classname.Equals("}")){
								if(target >= 0){
									_elements[target]._InitialSet=temp;
								}
								break;
							}

							IDExist=false;
							//指定形式かどうかチェック．
							//変数 "(str) ","(str) ","(int)"
							if(sa.Length==3){
								IDExist=true;
								if(int.TryParse(sa[0],System.Globalization.NumberStyles.Any,
										    System.Globalization.NumberFormatInfo.InvariantInfo,
										    out num)){
									IDExist=false;
								}
								if(int.TryParse(sa[1],System.Globalization.NumberStyles.Any,
										    System.Globalization.NumberFormatInfo.InvariantInfo,
										    out num)){
									IDExist=false;
								}
								if(!int.TryParse(sa[2],System.Globalization.NumberStyles.Any,
										      System.Globalization.NumberFormatInfo.InvariantInfo,
										      out num)){
									IDExist=false;
								}
							}
							if(IDExist){
								//validation
								if(target >= 0){
									_elements[target]._InitialSet=temp;
								}
								name=sa[1];
								ID=int.Parse(sa[2]);
								target=-1;
								temp="";
								for(int i=0;i<_numElement;i++){
									if(_elements[i].isSameObject(name,classname,ID)){
										target=i;
										break;
									}
								}
							}else{
								//一時記憶
								temp = temp +word+" ";
							}
						}
					}
          }
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			} finally {
				inp.Close();
			}

			return true;
		}

		/// <summary>
		/// Serialises the shared state as indented UTF-8 XML. The output has a root carrying the
		/// system ID, a property element with fusion timing and time step, a component list with
		/// one entry per element, and a wiring list with one entry per connection. Only the counted
		/// entries of each array are written. Any exception prints the trace and returns false.
		/// </summary>
		private static bool writeXML(string filename){
			try{
				XmlTextWriter txt=new XmlTextWriter(filename, System.Text.Encoding.UTF8);
				txt.Formatting=Formatting.Indented;

				//XML start
				txt.WriteStartDocument();


				{
				txt.WriteStartElement(McDefine.xml_MAINSYSTEM);
					txt.WriteAttributeString(McDefine.xml_ID,"",_ID);
					txt.WriteStartElement(McDefine.xml_PROPERTY);
						txt.WriteAttributeString(McDefine.xml_DATAFUSIONTIMING,"",_DataFusionTiming);
						txt.WriteAttributeString(McDefine.xml_TIMESTEP,"",_TimeStep.ToString());
					txt.WriteEndElement();

					txt.WriteStartElement(McDefine.xml_COMPONENT);
					int i,j;
					// Elements are written in array order, so input ports come first, then
					// components, then output ports.
					for(i=0;i<_numElement;i++){
						txt.WriteStartElement(McDefine.xml_CALELEMENT);
							txt.WriteAttributeString(McDefine.xml_ID,"",_elements[i].ID);
							txt.WriteAttributeString(McDefine.xml_MODEL,"",_elements[i].Model);
							txt.WriteAttributeString(McDefine.xml_FACTORYID,"",_elements[i].FactoryID);
							txt.WriteAttributeString(McDefine.xml_KIND,"",_elements[i].ShapeKind);
							txt.WriteAttributeString(McDefine.xml_X,"",_elements[i].X.ToString());
							txt.WriteAttributeString(McDefine.xml_Y,"",_elements[i].Y.ToString());
							txt.WriteAttributeString(McDefine.xml_ROTATION,"",_elements[i].Rotation.ToString());
							txt.WriteAttributeString(McDefine.xml_Width,"",_elements[i].Width.ToString());
							txt.WriteAttributeString(McDefine.xml_Height,"",_elements[i].Height.ToString());
							txt.WriteAttributeString(McDefine.xml_ElementName,"",_elements[i].ElementName);

							txt.WriteStartElement(McDefine.xml_PROPERTY);
							for(j=0;j<_elements[i]._numProperty;j++){
								txt.WriteStartElement(McDefine.xml_VARIABLE);
									txt.WriteAttributeString(McDefine.xml_KEY,"",_elements[i].Property[j].Key);
									txt.WriteAttributeString(McDefine.xml_NAME,"",_elements[i].Property[j].Name);
									txt.WriteAttributeString(McDefine.xml_DATATYPE,"",_elements[i].Property[j].DataType);
									txt.WriteAttributeString(McDefine.xml_VALUE,"",_elements[i].Property[j].Value);
								txt.WriteEndElement();
							}
							txt.WriteEndElement();

							txt.WriteStartElement(McDefine.xml_INITIAL_SET);
							for(j=0;j<_elements[i]._numInitialSet;j++){
								txt.WriteStartElement(McDefine.xml_VARIABLE);
									txt.WriteAttributeString(McDefine.xml_KEY,"",_elements[i].InitialSet[j].Key);
									txt.WriteAttributeString(McDefine.xml_NAME,"",_elements[i].InitialSet[j].Name);
									txt.WriteAttributeString(McDefine.xml_DATATYPE,"",_elements[i].InitialSet[j].DataType);
									txt.WriteAttributeString(McDefine.xml_VALUE,"",_elements[i].InitialSet[j].Value);
								txt.WriteEndElement();
							}
							txt.WriteEndElement();

							// Receive ports are written before send ports inside a single port
							// element.
							txt.WriteStartElement(McDefine.xml_PORT);
							for(j=0;j<_elements[i]._numReceivePort;j++){
								txt.WriteStartElement(McDefine.xml_RECEIVE_PORT);
									txt.WriteAttributeString(McDefine.xml_ID,"",_elements[i].ReceivePort[j].ID);
									txt.WriteAttributeString(McDefine.xml_DIRECTION,"",_elements[i].ReceivePort[j].Direction.ToString());
								txt.WriteEndElement();
							}
							for(j=0;j<_elements[i]._numSendPort;j++){
								txt.WriteStartElement(McDefine.xml_SEND_PORT);
									txt.WriteAttributeString(McDefine.xml_ID,"",_elements[i].SendPort[j].ID);
									txt.WriteAttributeString(McDefine.xml_DIRECTION,"",_elements[i].SendPort[j].Direction.ToString());
								txt.WriteEndElement();
							}
							txt.WriteEndElement();
						txt.WriteEndElement();
					}
					txt.WriteEndElement();

					txt.WriteStartElement(McDefine.xml_WIRING);
					// Connections are written in file order, and each one's From and To match port
					// IDs written in the component list above.
					for(i=0;i<_numConnection;i++){
						txt.WriteStartElement(McDefine.xml_CONNECTION);
							txt.WriteAttributeString(McDefine.xml_ID,"",_Connection[i].ID);
							txt.WriteAttributeString(McDefine.xml_FROM,"",_Connection[i].From);
							txt.WriteAttributeString(McDefine.xml_TO,"",_Connection[i].To);
							txt.WriteAttributeString(McDefine.xml_TRANINFO,"",_Connection[i].TranInfo);
							txt.WriteAttributeString(McDefine.xml_FACTORYID,"",_Connection[i].FactoryID);
							txt.WriteAttributeString(McDefine.xml_NAME,"",_Connection[i].Name);
							// This property element is closed only by the third of the four
							// closing calls at the end of the loop body. The pattern,
							// interpolation and cell-getter elements below are therefore written
							// inside it, after the variables.
							txt.WriteStartElement(McDefine.xml_PROPERTY);
							for(j=0;j<_Connection[i]._numProperty;j++){
								txt.WriteStartElement(McDefine.xml_VARIABLE);
									txt.WriteAttributeString(McDefine.xml_KEY,"",_Connection[i].Property[j].Key);
									txt.WriteAttributeString(McDefine.xml_NAME,"",_Connection[i].Property[j].Name);
									txt.WriteAttributeString(McDefine.xml_DATATYPE,"",_Connection[i].Property[j].DataType);
									txt.WriteAttributeString(McDefine.xml_VALUE,"",_Connection[i].Property[j].Value);
								txt.WriteEndElement();
							}

							txt.WriteStartElement("SendElementOutPattern");
							txt.WriteAttributeString("PatternID","",_Connection[i].SendElementOutPatternID);
							txt.WriteEndElement();

							txt.WriteStartElement("ReceiveElementInPattern");
							txt.WriteAttributeString("PatternID","",_Connection[i].ReceiveElementInPatternID);
							txt.WriteEndElement();

							txt.WriteStartElement(McDefine.xml_INTERPOLATETYPE);
							txt.WriteAttributeString("Kind","",_Connection[i].InterpolateType);
							txt.WriteEndElement();

							txt.WriteStartElement("CellDataGetter");
							for(j=0;j<_Connection[i]._CellDataGetter.NumCellIndex;j++){
								txt.WriteStartElement("Index");
								txt.WriteAttributeString("Order","",_Connection[i]._CellDataGetter.CellIndex[j].Order.ToString());
								txt.WriteAttributeString("Value","",_Connection[i]._CellDataGetter.CellIndex[j].Value.ToString());
								txt.WriteEndElement();
							}
							// CellData is opened inside CellDataGetter after its Index entries.
							// The first two closing calls that follow end CellData and then
							// CellDataGetter.
							txt.WriteStartElement("CellData");
							for(j=0;j<_Connection[i]._CellDataGetter.NumCellData;j++){
								txt.WriteStartElement("Index");
								txt.WriteAttributeString("Order","",_Connection[i]._CellDataGetter.CellData[j].Order.ToString());
								txt.WriteAttributeString("Value","",_Connection[i]._CellDataGetter.CellData[j].Value.ToString());
								txt.WriteEndElement();
							}
							txt.WriteEndElement();
							txt.WriteEndElement();
							txt.WriteEndElement();
						txt.WriteEndElement();
					}
					txt.WriteEndElement();
				txt.WriteEndElement();
				}
				txt.WriteEndDocument();
				txt.Close();
			} catch(Exception e) {
				Console.WriteLine(e.StackTrace);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Chooses the paths and the time origin, then runs the steps in a fixed order. With no
		/// arguments it prompts for four paths and an index date. One argument is a project name
		/// whose .dat, .pmt, .ist and .xml files are used, and two add an index date. Four give the
		/// three input paths and an index date. Any other count prints usage and exits after Enter.
		/// </summary>
		private static void Main(string[] args)
		{

			//どこかで定義しておかないと身動きが取れない．

			string projectname="SCF_1865";
			string scffile=projectname+".dat";
			string pmtfile=projectname+".pmt";
			string istfile=projectname+".ist";
			string xmlfile=projectname+".xml";
			int Year=2004;
			int Month=1;
			int Day=1;

			if(args.Length==0){
				//入力
				Console.WriteLine("Please Input 'Scf File' Path.");
				scffile=Console.ReadLine();
				Console.WriteLine("Please Input 'Parameter File' Path.");
				pmtfile=Console.ReadLine();
				Console.WriteLine("Please Input 'Initial State File' Path.");
				istfile=Console.ReadLine();
				Console.WriteLine("Please Input 'Output XML File' Path.");
				xmlfile=Console.ReadLine();
				Console.WriteLine("Please Input 'Index Date'.");
				string indexdata=Console.ReadLine();
				// An 8-character index date is year, month and day with a four-digit year. A
				// 6-character one is the same with a two-digit year, where 70 and above go to the
				// 1900s and below to the 2000s. A 4-character one is a year starting on its first
				// day. Any other length keeps the defaults, and non-digit text throws from
				// int.Parse.
				if(indexdata.Length==8){
					Year=int.Parse(indexdata.Substring(0,4));
					Month=int.Parse(indexdata.Substring(4,2));
					Day=int.Parse(indexdata.Substring(6,2));
				}else if(indexdata.Length==6){
					Year=int.Parse(indexdata.Substring(0,2));
					if(Year >= 70){
						Year+=1900;
					}
					else{
						Year+=2000;
					}
					Month=int.Parse(indexdata.Substring(2,2));
					Day=int.Parse(indexdata.Substring(4,2));
				}else if(indexdata.Length==4){
					Year=int.Parse(indexdata);
					Month=1;
					Day=1;
				}
			}
			else if(args.Length==1){
				//プロジェクト名
				projectname = args[0];
				scffile=projectname+".dat";
				pmtfile=projectname+".pmt";
				istfile=projectname+".ist";
				xmlfile=projectname+".xml";
				// A lone project name sets a fixed default origin with month and day 1 instead of
				// prompting.
				Year=1970;
				Month=1;
				Day=1;
			}
			else if(args.Length==2){
				//プロジェクト名+Index日情報
				projectname = args[0];
				scffile=projectname+".dat";
				pmtfile=projectname+".pmt";
				istfile=projectname+".ist";
				xmlfile=projectname+".xml";
				if(args[1].Length==8){
					Year=int.Parse(args[1].Substring(0,4));
					Month=int.Parse(args[1].Substring(4,2));
					Day=int.Parse(args[1].Substring(6,2));
				}else if(args[1].Length==6){
					Year=int.Parse(args[1].Substring(0,2));
					if(Year >= 70){
						Year+=1900;
					}
					else{
						Year+=2000;
					}
					Month=int.Parse(args[1].Substring(2,2));
					Day=int.Parse(args[1].Substring(4,2));
				}else if(args[1].Length==4){
					Year=int.Parse(args[1]);
					Month=1;
					Day=1;
				}
			}
			else if(args.Length==4){
				//直接ファイル名
				scffile=args[0];
				pmtfile=args[1];
				istfile=args[2];
				// The XML name is the structure file path with its extension changed, so
				// "SCF_1865.dat" gives "SCF_1865.xml".
				xmlfile=Path.ChangeExtension(scffile,".xml");
				if(args[3].Length==8){
					Year=int.Parse(args[3].Substring(0,4));
					Month=int.Parse(args[3].Substring(4,2));
					Day=int.Parse(args[3].Substring(6,2));
				}else if(args[3].Length==6){
					Year=int.Parse(args[3].Substring(0,2));
					if(Year >= 70){
						Year+=1900;
					}
					else{
						Year+=2000;
					}
					Month=int.Parse(args[3].Substring(2,2));
					Day=int.Parse(args[3].Substring(4,2));
				}else if(args[3].Length==4){
					Year=int.Parse(args[3]);
					Month=1;
					Day=1;
				}
			}
			else{
				Console.WriteLine("Please Check Args");
				Console.WriteLine("1. ./SCFConverter [projectname]");
				Console.WriteLine("2. ./SCFConverter [projectname] [indexdate]");
				Console.WriteLine("3. ./SCFConverter [scffile] [pmtfile] [istfile] [indexdate]");
				Console.WriteLine("[indexdate] = 700101, 041018, 19700101, 20041018 etc..");
				Console.ReadLine();
				return;
			}

			Console.WriteLine("Start SCF Convert\n");

			//各記憶ファイルを順次読み込んでいく．
			Console.WriteLine("All File Reading --- Start");
			// A failed read is reported, but the run continues and the completion line prints
			// either way.
			if(!readScfFile(scffile)){
				Console.WriteLine("Read Error ScfFile:"+scffile);
			}
			Console.WriteLine("Read Complete ScfFile:"+scffile);

			if(!readParameterFile(pmtfile)){
				Console.WriteLine("Read Error PmtFile:"+pmtfile);
			}
			Console.WriteLine("Read Complete PmtFile:"+pmtfile);

			if(!readInitialStateFile(istfile)){
				Console.WriteLine("Read Error IstFile:"+istfile);
			}
			Console.WriteLine("Read Complete IstFile:"+istfile);
			Console.WriteLine("All File Reading --- End");
			Console.WriteLine("");

			//必ず設定する必要がある．
			//ここから ---
			_date=getDate();
			_DataFusionTiming="ASYNCHRONOUS";
			_TimeStep=60;
			// new DateTime throws for a month or day out of range, such as month 13.
			_timeorigin=new DateTime(Year,Month,Day);
			//-- ここまで　

			Console.WriteLine("Get Date:"+_date);
			Console.WriteLine("Set-TimeOrigin:"+_timeorigin.ToString());
			Console.WriteLine("Auto Setting-Data Fusion Timing:"+_DataFusionTiming);
			Console.WriteLine("Auto Setting-TimeStep:"+_TimeStep.ToString());
			Console.WriteLine("");

			//全てのモデル・接続ポートのパラメータ・ポート番号・接続先
			if(!settingAllModel()){
				Console.WriteLine("Error : Setting Model");
			}
			Console.WriteLine("Complete : Setting Model");
			Console.WriteLine("");

			if(!setElementPosition()){
				Console.WriteLine("Error : Setting Element Position");
			}
			Console.WriteLine("Complete : Setting Element Position");
			Console.WriteLine("");

			if(!writeXML(xmlfile)){
				Console.WriteLine("Write Error XMLFile"+xmlfile);
			}
			Console.WriteLine("Write Complete XMLFile:"+xmlfile);
			Console.WriteLine("");

			Console.WriteLine("End SCF Convert\n");
			// Waits for one line of input before the program ends.
			Console.ReadLine();
		}
	}
}
