using System;
using System.IO;
using System.Text;

namespace SCFConverter
{
	/// <summary>
	/// A StreamReader that also reads word by word. A word is a run of characters that are not
	/// spaces, tabs or line breaks; the character that ends it is left unread, so a ReadLine()
	/// right after a word gives the rest of that line.
	/// </summary>
	class OhStreamReader : StreamReader
	{
		public OhStreamReader(string aPath,bool aDetectEncoding) : base(aPath,aDetectEncoding){
		}

		private static bool isWhite(int c){
			return c==' ' || c=='\t' || c=='\r' || c=='\n';
		}

		/// <summary>
		/// Skips spaces, tabs and line breaks.
		/// </summary>
		public void skipWhites(){
			while(Peek()>=0 && isWhite(Peek())){
				Read();
			}
		}

		/// <summary>
		/// Skips white space, line breaks included, and returns the next word, or "" at the end of
		/// the file.
		/// </summary>
		public string readWord(){
			StringBuilder word=new StringBuilder();
			skipWhites();
			while(Peek()>=0 && !isWhite(Peek())){
				word.Append((char)Read());
			}
			return word.ToString();
		}
	}
}
