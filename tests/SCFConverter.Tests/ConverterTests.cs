/*
 * Checks the converter end to end. Each test puts a project into a new temporary folder, either by
 * copying the demo .dat, .pmt and .ist from the sample folder next to the test assembly or by
 * writing them from strings. It then runs SCFConverter.dll through dotnet with given arguments and
 * standard input, and checks the printed text and the written XML with XPath. Elements are found
 * by their ElementName, "(class)object-number", and connections by the port IDs in their From and
 * To.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using Xunit;

namespace SCFConverter.Tests
{
	/// <summary>
	/// Runs the built SCFConverter as a user does, in its own process and folder, and reads what it
	/// prints and the XML it writes.
	/// </summary>
	public class ConverterTests
	{
		// Every component class settingAllModel knows, fed by an I_file_matrix input, and one
		// class it does not know (Dam).
		private const string ClassesDat=
			"1 5 0 0 2\n[InputPorts]\n0 I_file_matrix grid.txt T\n"+
			"[Components]\n0 KsEdgeFc2dEvp 1 basin1\n1 Wtake 2 take1\n2 Adder 3 add1\n3 Diver 4 div1 a b c 0.5\n4 Dam 5 dam1\n"+
			"[Iterators]\n[OutputPorts]\n0 O_file 0 area.txt T\n1 O_file 0 flow.txt T\n[ConditionPorts]\n"+
			"[ConnectPorts]\nr 0 c 0 rp 0\nc 0 sp 0 c 1 rp 0\nc 0 spSarea 0 s 0\nc 1 sp 0 c 2 rp 0\n"+
			"c 1 sp2 1 c 3 rp 0\nc 3 sp 0 c 2 rp 1\nc 3 sp 1 c 4 rp 0\nc 2 sp 0 s 1\nz\n";
		/// <summary>
		/// Blocks sit between the braces; each opens with class, object name and number, then the
		/// values for that element, so Wtake take1 2 gives 0.3 and then 30.
		/// </summary>
		private const string ClassesPmt=
			"PMT classes file\n{\nKsEdgeFc2dEvp basin1 1\n60 edge.txt perm.txt 100 200 10 20\nWtake take1 2\n0.3 30\n}\n";
		/// <summary>
		/// Only basin1 has a block here; its edgeflow.txt is expected back as m_edgeDisFileName.
		/// </summary>
		private const string ClassesIst="IST classes file v1\n{\nKsEdgeFc2dEvp basin1 1\n0 edgeflow.txt\n}\n";

		private static string newDir(){
			// A GUID name gives each test its own folder, so tests running in parallel never share
			// files; the folder is not removed afterwards.
			string dir=Path.Combine(Path.GetTempPath(),"scf-"+Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// A new folder holding the sample project as aName.dat, aName.pmt and aName.ist.
		private static string sampleDir(string aName){
			string dir=newDir();
			foreach(string ext in new string[]{".dat",".pmt",".ist"}){
				// The copies are renamed to aName because a run given only a project name is
				// expected to read aName.dat, aName.pmt and aName.ist.
				File.Copy(Path.Combine(AppContext.BaseDirectory,"sample","demo"+ext),Path.Combine(dir,aName+ext));
			}
			return dir;
		}

		private static string modelDir(string aName,string aDat,string aPmt,string aIst){
			string dir=newDir();
			File.WriteAllText(Path.Combine(dir,aName+".dat"),aDat);
			File.WriteAllText(Path.Combine(dir,aName+".pmt"),aPmt);
			if(aIst!=null){
				File.WriteAllText(Path.Combine(dir,aName+".ist"),aIst);
			}
			return dir;
		}

		/// <summary>
		/// ArgumentList passes each argument whole, without quoting. Standard input is written and
		/// closed, so a read past the given answers sees end of input instead of waiting. Output is
		/// read to its end before WaitForExit, because a child that fills the pipe would otherwise
		/// block and hang the test.
		/// </summary>
		private static string run(string aDir,string aInput,params string[] aArgs){
			ProcessStartInfo info=new ProcessStartInfo("dotnet");
			info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory,"SCFConverter.dll"));
			foreach(string arg in aArgs){
				info.ArgumentList.Add(arg);
			}
			info.WorkingDirectory=aDir;
			info.RedirectStandardInput=true;
			info.RedirectStandardOutput=true;
			using(Process p=Process.Start(info)){
				p.StandardInput.Write(aInput);
				p.StandardInput.Close();
				string output=p.StandardOutput.ReadToEnd();
				p.WaitForExit();
				return output;
			}
		}

		private static XmlDocument load(string aPath){
			XmlDocument doc=new XmlDocument();
			doc.Load(aPath);
			return doc;
		}

		// The value of property or initial value aKey of the element named "(class)object-number".
		private static string value(XmlDocument aDoc,string aElementName,string aKey){
			// The //Variable step matches Property and InitialSet variables alike. Null means no
			// such element or key, which the asserts keep apart from an empty Value.
			XmlNode node=aDoc.SelectSingleNode("//CalElement[@ElementName='"+aElementName+"']//Variable[@Key='"+aKey+"']/@Value");
			return node==null ? null : node.Value;
		}

		private static string origin(XmlDocument aDoc){
			// Reads the rain.txt input of the demo sample, so it only works on folders made by
			// sampleDir; the parts are not zero-padded, as in 1975-3-15.
			return value(aDoc,"(I_file)rain.txt-0","m_lOriginYear")+"-"+value(aDoc,"(I_file)rain.txt-0","m_lOriginMonth")+"-"+value(aDoc,"(I_file)rain.txt-0","m_lOriginDay");
		}

		// "sender > receiver: out pattern, in pattern, cell index" of connection i, with the
		// elements found by the port IDs that the XML holds.
		private static string connection(XmlDocument aDoc,int i){
			// Connections are counted in document order, which the tests expect to follow the
			// lines of [ConnectPorts]. An end whose ID no element owns shows as ?, while a missing
			// pattern or Index node throws NullReferenceException.
			XmlNode c=aDoc.SelectNodes("//Connection")[i];
			XmlNode from=aDoc.SelectSingleNode("//CalElement[Port/SendPort/@ID='"+c.Attributes["From"].Value+"']/@ElementName");
			XmlNode to=aDoc.SelectSingleNode("//CalElement[Port/ReceivePort/@ID='"+c.Attributes["To"].Value+"']/@ElementName");
			return (from==null ? "?" : from.Value)+" > "+(to==null ? "?" : to.Value)+": "
				+c.SelectSingleNode(".//SendElementOutPattern/@PatternID").Value+", "
				+c.SelectSingleNode(".//ReceiveElementInPattern/@PatternID").Value+", "
				+c.SelectSingleNode(".//CellDataGetter/Index/@Value").Value;
		}

		[Fact]
		public void ProjectNameConvertsTheSampleWithOrigin1970(){
			string dir=sampleDir("demo");
			// A single argument is the project name; with no date given, the test expects the time
			// origin 1970-1-1.
			string output=run(dir,"","demo");

			Assert.Contains("Write Complete XMLFile:demo.xml",output);
			Assert.DoesNotContain("Error",output);
			XmlDocument doc=load(Path.Combine(dir,"demo.xml"));
			Assert.Equal("1970-1-1",origin(doc));
			Assert.Equal("rain.txt",value(doc,"(I_file)rain.txt-0","m_csReadFileNameWithPath"));
			Assert.Equal("60",value(doc,"(Lreservoir)res1-1","TIME_STEP"));
			Assert.Equal("0.002",value(doc,"(Lreservoir)res1-1","m_k"));
			Assert.Equal("5000",value(doc,"(Lreservoir)res1-1","m_storage"));
			Assert.Equal("500",value(doc,"(Kinem)river1-2","mL"));
			Assert.Equal("0.6",value(doc,"(Kinem)river1-2","mTheta"));
			Assert.Equal("2",value(doc,"(Kinem)river1-2","mK-1"));
			Assert.Equal("3",value(doc,"(Kinem)river1-2","mZ-0"));
			Assert.Equal("0.7",value(doc,"(Kinem)river1-2","mQc-1"));
			Assert.Equal("out1.txt",value(doc,"(O_file)out1.txt-0","m_csOutFileNameWithPath"));
			Assert.Equal("(I_file)rain.txt-0 > (Lreservoir)res1-1: ANY, TopIn, 0",connection(doc,0));
			Assert.Equal("(Lreservoir)res1-1 > (Kinem)river1-2: BottomOut, TopIn, 0",connection(doc,1));
			Assert.Equal("(Kinem)river1-2 > (O_file)out1.txt-0: BottomOut, ANY, 0",connection(doc,2));
		}

		/// <summary>
		/// The cases cover eight-, six- and four-digit dates: 04 is expected to become 2004 and 75
		/// to become 1975, and a bare year gives month and day 1.
		/// </summary>
		[Theory]
		[InlineData("20041018","2004-10-18")]
		[InlineData("041018","2004-10-18")]
		[InlineData("750315","1975-3-15")]
		[InlineData("1999","1999-1-1")]
		public void ProjectNameAndDateSetTheTimeOrigin(string aDate,string aOrigin){
			string dir=sampleDir("demo");
			run(dir,"","demo",aDate);

			Assert.Equal(aOrigin,origin(load(Path.Combine(dir,"demo.xml"))));
		}

		[Fact]
		public void ThreeFilesAndDateWriteTheXmlNamedAfterTheStructureFile(){
			string dir=sampleDir("model");
			// Renaming the .pmt and .ist away from the structure file's name shows that the
			// four-argument form reads the paths it is given.
			File.Move(Path.Combine(dir,"model.pmt"),Path.Combine(dir,"params.pmt"));
			File.Move(Path.Combine(dir,"model.ist"),Path.Combine(dir,"state.ist"));
			string output=run(dir,"","model.dat","params.pmt","state.ist","19991231");

			Assert.Contains("Write Complete XMLFile:model.xml",output);
			XmlDocument doc=load(Path.Combine(dir,"model.xml"));
			Assert.Equal("1999-12-31",origin(doc));
			Assert.Equal("0.002",value(doc,"(Lreservoir)res1-1","m_k"));
			Assert.Equal("5000",value(doc,"(Lreservoir)res1-1","m_storage"));

			// A dotted folder keeps its whole path.
			Directory.CreateDirectory(Path.Combine(dir,"run.1"));
			File.Move(Path.Combine(dir,"model.dat"),Path.Combine(dir,"run.1","model.dat"));
			output=run(dir,"","run.1/model.dat","params.pmt","state.ist","19991231");

			Assert.Contains("Write Complete XMLFile:run.1/model.xml",output);
			Assert.True(File.Exists(Path.Combine(dir,"run.1","model.xml")));
		}

		[Fact]
		public void NoArgumentsAsksForThePathsAndTheDate(){
			string dir=sampleDir("demo");
			// The answers are given in this order: structure file, .pmt, .ist, output XML, then
			// date.
			string output=run(dir,"demo.dat\ndemo.pmt\ndemo.ist\nout.xml\n041018\n\n");

			Assert.Contains("Please Input 'Scf File' Path.",output);
			Assert.Contains("Please Input 'Index Date'.",output);
			XmlDocument doc=load(Path.Combine(dir,"out.xml"));
			Assert.Equal("2004-10-18",origin(doc));
			Assert.Equal("5000",value(doc,"(Lreservoir)res1-1","m_storage"));
		}

		[Fact]
		public void AnyOtherNumberOfArgumentsPrintsTheUsage(){
			string dir=sampleDir("demo");
			// Three arguments match none of the accepted forms, so the usage text is printed and
			// nothing is converted.
			string output=run(dir,"\n","demo","demo","demo");

			Assert.Contains("Please Check Args",output);
			Assert.Contains("3. ./SCFConverter [scffile] [pmtfile] [istfile] [indexdate]",output);
			Assert.DoesNotContain("Start SCF Convert",output);
			Assert.Empty(Directory.GetFiles(dir,"*.xml"));
		}

		[Fact]
		public void AFileThatCannotBeReadIsReportedAndTheModelsStartEmpty(){
			// The structure file has no [Iterators] header.
			string dir=modelDir("river",
				"1 3 0 0 1\n[InputPorts]\n0 I_file rain.txt T\n[Components]\n0 Kinem 1 river1\n1 Lreservoir 2 res1\n2 KsEdgeFc2dEvp 3 basin1\n"+
				"[OutputPorts]\n0 O_file 0 out.txt T\n[ConditionPorts]\n[ConnectPorts]\nr 0 c 0 rpl 0\nr 0 c 2 rp 0\nc 2 sp 0 c 1 rp 0\nc 1 sp 0 c 0 rpu 0\nc 0 sp 0 s 0\nz\n",
				"PMT river file\n{\nKinem river1 1\n800 5 0.02 0.03 2 60 0.5\n1 2 3\n4 5 6\n"+
				"Lreservoir res1 2\n0.002 60\nKsEdgeFc2dEvp basin1 3\n60 edge.txt perm.txt 100 200 10 20\n}\n",null);
			// No .ist is written, so its read error is reported while conversion goes on; the
			// structure file is still read without error even though [Iterators] is missing.
			string output=run(dir,"","river");

			Assert.Contains("Read Error IstFile:river.ist",output);
			Assert.DoesNotContain("Read Error ScfFile",output);
			Assert.Contains("Write Complete XMLFile:river.xml",output);
			XmlDocument doc=load(Path.Combine(dir,"river.xml"));
			// With no initial values, mQc-2, m_storage and m_edgeDisFileName are expected at 0, 0
			// and empty, while mZ-2 takes 6, the last number of river1's third .pmt line.
			Assert.Equal("6",value(doc,"(Kinem)river1-1","mZ-2"));
			Assert.Equal("2",value(doc,"(Kinem)river1-1","mDiv_temp"));
			Assert.Equal("0",value(doc,"(Kinem)river1-1","mQc-2"));
			Assert.Equal("0",value(doc,"(Lreservoir)res1-2","m_storage"));
			Assert.Equal("",value(doc,"(KsEdgeFc2dEvp)basin1-3","m_edgeDisFileName"));
			// The rpl port on the first river1 line of [ConnectPorts] is expected to give the
			// Lateral in-pattern.
			Assert.Equal("(I_file)rain.txt-0 > (Kinem)river1-1: ANY, Lateral, 0",connection(doc,0));
		}

		[Fact]
		public void EveryClassGetsItsModelPropertiesAndPatterns(){
			string dir=modelDir("classes",ClassesDat,ClassesPmt,ClassesIst);
			// 30 is a single value and is refused; 30,40 is then accepted and gives Dim1 30 and
			// Dim2 40 on the first connection.
			string output=run(dir,"30\n30,40\n","classes");

			// The matrix input asks once more after an answer that is not two values.
			Assert.Equal(2,output.Split("Please Input 'I_file_matrix:grid.txt' Data X Y length.").Length-1);
			// Dam has no model of its own, so it is swapped for SimpleDam while its ElementName
			// keeps (Dam).
			Assert.Contains("[Dam] is exchanged to [SimpleDam].",output);
			Assert.DoesNotContain("Error",output);
			XmlDocument doc=load(Path.Combine(dir,"classes.xml"));
			Assert.Equal("NormeVikHydrologySimpleDamModel",doc.SelectSingleNode("//CalElement[@ElementName='(Dam)dam1-5']/@Model").Value);
			Assert.Equal("3600",value(doc,"(I_file_matrix)grid.txt-0","m_dMarginTime"));
			Assert.Equal("perm.txt",value(doc,"(KsEdgeFc2dEvp)basin1-1","m_s2file"));
			Assert.Equal("20",value(doc,"(KsEdgeFc2dEvp)basin1-1","m_dy"));
			Assert.Equal("edgeflow.txt",value(doc,"(KsEdgeFc2dEvp)basin1-1","m_edgeDisFileName"));
			Assert.Equal("30",value(doc,"(Wtake)take1-2","TIME_STEP"));
			Assert.Equal("0.3",value(doc,"(Wtake)take1-2","m_dB"));
			// Adder has no .pmt block, yet m_dStepTime is expected to be 60.
			Assert.Equal("60",value(doc,"(Adder)add1-3","m_dStepTime"));
			// 0.5 appears only after div1's name on its [Components] line, the part kept as the
			// element's option text.
			Assert.Equal("0.5",value(doc,"(Diver)div1-4","m_dA"));
			XmlNode matrix=doc.SelectNodes("//Connection")[0];
			Assert.Equal("30",matrix.SelectSingleNode(".//Variable[@Key='Dim1']/@Value").Value);
			Assert.Equal("40",matrix.SelectSingleNode(".//Variable[@Key='Dim2']/@Value").Value);
			// Expected patterns follow the ports: spSarea takes cell index 1, sp 1 and sp2 1 give
			// SecondOut, and a connection into an O_file gets ANY.
			Assert.Equal("(I_file_matrix)grid.txt-0 > (KsEdgeFc2dEvp)basin1-1: ANY2D, RainData2D, 0",connection(doc,0));
			Assert.Equal("(KsEdgeFc2dEvp)basin1-1 > (Wtake)take1-2: BottomOut, TopIn, 0",connection(doc,1));
			Assert.Equal("(KsEdgeFc2dEvp)basin1-1 > (O_file)area.txt-0: BottomOut, ANY, 1",connection(doc,2));
			Assert.Equal("(Wtake)take1-2 > (Adder)add1-3: BottomOut, 毎秒データ, 0",connection(doc,3));
			Assert.Equal("(Wtake)take1-2 > (Diver)div1-4: SecondOut, TopIn, 0",connection(doc,4));
			Assert.Equal("(Diver)div1-4 > (Adder)add1-3: BottomOut, 毎秒データ, 0",connection(doc,5));
			Assert.Equal("(Diver)div1-4 > (Dam)dam1-5: SecondOut, TopIn, 0",connection(doc,6));
			Assert.Equal("(Adder)add1-3 > (O_file)flow.txt-0: ANY, ANY, 0",connection(doc,7));
		}

		private static string position(XmlDocument aDoc,string aElementName){
			XmlNode e=aDoc.SelectSingleNode("//CalElement[@ElementName='"+aElementName+"']");
			return e.Attributes["X"].Value+"/"+e.Attributes["Y"].Value;
		}

		[Fact]
		public void ElementsArePlacedByColumnAndRow(){
			// A chain: every component gets a column of its own.
			string dir=sampleDir("demo");
			run(dir,"","demo");
			XmlDocument doc=load(Path.Combine(dir,"demo.xml"));
			// In this chain the components sit 120 apart in X, at 120 and 240.
			Assert.Equal("0/15",position(doc,"(I_file)rain.txt-0"));
			Assert.Equal("120/0",position(doc,"(Lreservoir)res1-1"));
			Assert.Equal("240/15",position(doc,"(Kinem)river1-2"));
			Assert.Equal("250/25",position(doc,"(O_file)out1.txt-0"));

			// Two parallel lines: the first column's components get rows of their own.
			dir=modelDir("parallel",
				"2 2 0 0 2\n[InputPorts]\n0 I_file a.txt T\n1 I_file b.txt T\n[Components]\n0 Lreservoir 1 resA\n1 Lreservoir 2 resB\n"+
				"[Iterators]\n[OutputPorts]\n0 O_file 0 outA.txt T\n1 O_file 0 outB.txt T\n[ConditionPorts]\n"+
				"[ConnectPorts]\nr 0 c 0 rp 0\nr 1 c 1 rp 0\nc 0 sp 0 s 0\nc 1 sp 0 s 1\nz\n",
				"PMT parallel file\n{\nLreservoir resA 1\n0.002 60\nLreservoir resB 2\n0.003 60\n}\n",
				"IST parallel file v1\n{\nLreservoir resA 1\n0 100\nLreservoir resB 2\n0 200\n}\n");
			run(dir,"","parallel");
			doc=load(Path.Combine(dir,"parallel.xml"));
			// Here the two inputs sit 60 apart in Y and the two components 30 apart, both
			// components at X 120.
			Assert.Equal("0/0",position(doc,"(I_file)a.txt-0"));
			Assert.Equal("0/60",position(doc,"(I_file)b.txt-0"));
			Assert.Equal("120/0",position(doc,"(Lreservoir)resA-1"));
			Assert.Equal("120/30",position(doc,"(Lreservoir)resB-2"));
		}

		[Fact]
		public void TwoAnswersThatAreNotTwoValuesStopTheSettingButTheXmlIsWritten(){
			string dir=modelDir("classes",ClassesDat,ClassesPmt,ClassesIst);
			// 30 is one value and 30 40 50 is three, so both answers are refused.
			string output=run(dir,"30\n30 40 50\n","classes");

			Assert.Contains("Error : Setting Model",output);
			Assert.Contains("Write Complete XMLFile:classes.xml",output);
			Assert.True(File.Exists(Path.Combine(dir,"classes.xml")));
		}
	}
}
