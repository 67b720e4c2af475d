/*
 * Wraps a readable stream, either a file opened read-only or a caller's stream, and layers an XML
 * reader over it on demand through Extend. The reader-based methods share one forward-only cursor,
 * so Extend must run first and sections must be opened in document order. Dispose closes the
 * reader and the stream, including a stream passed in.
 */
using System;
using System.IO;
using System.Xml;

namespace Veldetor.Secure.Parameters
{
	public class SourceParameters : IValidatable, IExtendible, IDisposable
	{
		#region Fields
		protected Stream _stream;
		protected XmlTextReader _reader;
		#endregion

		#region Constructors
		/// <summary>SourceParameters</summary>
		public SourceParameters(string uri)
		{
			_stream = File.Open(uri, FileMode.Open, FileAccess.Read);
		}
		/// <summary>SourceParameters</summary>
		public SourceParameters(Stream s)
		{
			_stream = s;
		}
		#endregion

		#region Properties
		internal Stream Stream { get { return _stream; } }
		internal XmlTextReader Reader { get { return _reader; } }
		#endregion

		#region Methods
		internal void Extend()
		{
			if (!Extended())
			{
				try
				{
					_reader = new XmlTextReader(_stream);
					// A null resolver stops the reader from fetching external resources that the
					// document refers to.
					_reader.XmlResolver = null;
				}
				catch (Exception) { throw; }
			}
		}

		public bool Valid()
		{
			// Before Extend, only whether the stream can be read decides validity.
			if (Extended())
			{
				if (_reader.ReadState.Equals(System.Xml.ReadState.Closed)) return false;
				if (_reader.ReadState.Equals(System.Xml.ReadState.Error)) return false;
			}

			if (!_stream.CanRead) return false;

			return true;
		}
		public bool Extended()
		{
			return (_reader != null) ? true : false;
		}

		/// <summary>Dispose</summary>
		public void Dispose()
		{
			try
			{
				if (Extended()) _reader.Close();

				_stream.Close();
			}
			catch (Exception) { throw; }
		}

		public virtual string GetSecureFileType()
		{
			if (!Reader.ReadToFollowing("secure-file")) throw new Exception();

			// Takes the value of the element's first attribute, whatever its name.
			Reader.MoveToAttribute(0);

			return Reader.Value;
		}
		public virtual Stream OpenSectionData(string sectionName)
		{
			OpenXmlSection(sectionName);

			if (!Reader.ReadToDescendant("data")) throw new Exception();

			MemoryStream ms = new MemoryStream();

			int length;
			// The data element's Base64 content is decoded in chunks of up to 8192 bytes until
			// ReadElementContentAsBase64 returns 0.
			byte[] buffer = new byte[8192];

			while ((length = Reader.ReadElementContentAsBase64(buffer, 0, buffer.GetLength(0))) > 0) ms.Write(buffer, 0, length);

			// Rewinds so callers read the decoded bytes from the start.
			ms.Position = 0;

			return ms;
		}
		public virtual bool OpenXmlSection(string sectionName)
		{
			return _reader.ReadToFollowing(sectionName);
		}
		#endregion
	}
}
