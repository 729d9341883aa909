/*
 * Builds an XML documentation file in memory: the constructor opens the doc root and writes the
 * assembly name, each WriteMember call appends one member element, and Close ends the root and
 * parses the buffer into an XmlDocument.
 */
namespace Jaltavan.Plugins.PostProcess {

	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using System.Collections.Generic;


	internal class DocXmlWriter : XmlTextWriter {

		public DocXmlWriter( string assemblyName ) :
			base( new MemoryStream(), Encoding.UTF8 ) {
			Indentation = 1;
			IndentChar = '\t';
			Formatting = Formatting.Indented;

			// opening
			WriteStartElement( "doc" );
			WriteStartElement( "assembly" );
			WriteElementString( "name", assemblyName );
			WriteEndElement();
		}

		public void WriteMember( MemberType type, String fullName, String summary, IEnumerable<KeyValuePair<String, String>> param, String returns ) {
			WriteStartElement( "member" );
			// The member-type value, cast to a char, becomes the prefix before the colon.
			WriteAttributeString( "name", ((Char)type) + ":" + fullName );
			WriteElementString( "summary", summary );
			if ( param != null ) {
				foreach ( KeyValuePair<String, String> p in param)
					WriteElementWithAtrib( "param", p.Value, "name", p.Key );
			}
			if ( returns != null )
				WriteElementString( "returns", returns );
			WriteEndElement();
		}
		public void WriteElementWithAtrib( String name, String value, String attName, String attValue ) {
			WriteStartElement( name );
			WriteAttributeString( attName, attValue );
			WriteString( value );
			WriteEndElement();
		}
		public XmlDocument Close() {
			WriteEndElement();

			Flush();

			// Flush has pushed all output into the stream, so it must be read from its start.
			BaseStream.Position = 0; // rewind
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.Load( BaseStream );

			base.Close();

			return xmlDoc;
		}
	}
}
