/*
 * Wraps an output stream and, on demand, a UTF-8 XmlTextWriter over it. Extend creates the writer
 * once, Valid checks the writer's state and whether the stream can still be written, and Dispose
 * ends the document and closes both. StartArchive, StartXmlSection and CloseXmlSection write
 * through Writer, which stays null until Extend has run, so Extend must come first.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Veldetor.Secure.Parameters
{
	public class TargetParameters : IValidatable, IExtendible, IDisposable
	{
		#region Fields
		protected Stream _stream;
		protected XmlTextWriter _writer;
		#endregion

		#region Constructors
		/// <summary>TargetParameters</summary>
		public TargetParameters(Stream s)
		{
			_stream = s;
		}
		#endregion

		#region Properties
		internal Stream Stream { get { return _stream; } }
		internal XmlTextWriter Writer { get { return _writer; } }
		#endregion

		#region Methods
		internal void Extend()
		{
			// Once the writer exists this is a no-op, so a second Extend keeps the first writer
			// and anything already written.
			if (!Extended())
			{
				try
				{
					_writer = new XmlTextWriter(_stream, Encoding.UTF8);
				}
				catch (Exception) { throw; }
			}
		}

		public bool Valid()
		{
			// Before Extend there is no writer state to check, so only the stream's writability
			// decides.
			if (Extended())
			{
				if (_writer.WriteState.Equals(System.Xml.WriteState.Closed)) return false;
				if (_writer.WriteState.Equals(System.Xml.WriteState.Error)) return false;
			}

			if (!_stream.CanWrite) return false;

			return true;
		}
		public bool Extended()
		{
			return (_writer != null) ? true : false;
		}

		/// <summary>Dispose</summary>
		public void Dispose()
		{
			try
			{
				if (Extended())
				{
					// WriteEndDocument closes any elements still open, so a document whose
					// sections were left open still ends well formed.
					_writer.WriteEndDocument();
					_writer.Close();
				}

				_stream.Close();
			}
			catch (Exception) { throw; }
		}

		/// <summary>Starts the document with the secure-file element that <see cref="SourceParameters.GetSecureFileType"/> reads back.</summary>
		public virtual void StartArchive(string type)
		{
			Writer.WriteStartDocument();
			Writer.WriteStartElement("secure-file");
			Writer.WriteAttributeString("type", type);
		}
		public virtual void StartXmlSection(string sectionName)
		{
			Writer.WriteStartElement(sectionName);
		}
		public virtual void CloseXmlSection()
		{
			Writer.WriteEndElement();
		}
		#endregion
	}
}
