using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

// In ZALRELIN.Device.Base beside NSValueType, so that the message readers under
// ZALRELIN.Device.Base.SMS see these classes without a using.
namespace ZALRELIN.Device.Base
{
	/// <summary>
	/// Writes a message text as a typedstream ("streamtyped") NSMutableAttributedString, the
	/// attributedBody of a message: the text, and one attribute run over all of it holding
	/// __kIMMessagePartAttributeName = 0. The layout is the one IOSSMSDBGeneral writes for a text
	/// part.
	/// </summary>
	internal class NSArchiver
	{
		private readonly StringBuilder text = new StringBuilder();

		public void Add(string value)
		{
			this.text.Append(value);
		}

		public byte[] GetAttributeBody
		{
			get
			{
				var bytes = new List<byte>();
				bytes.AddRange(new byte[] { 0x04, 0x0b });
				bytes.AddRange(Encoding.ASCII.GetBytes("streamtyped"));
				bytes.AddRange(new byte[] { 0x81, 0xe8, 0x03, 0x84, 0x01, 0x40, 0x84, 0x84, 0x84 });
				AddSharedString(bytes, "NSMutableAttributedString");
				bytes.AddRange(new byte[] { 0x00, 0x84, 0x84 });
				AddSharedString(bytes, "NSAttributedString");
				bytes.AddRange(new byte[] { 0x00, 0x84, 0x84 });
				AddSharedString(bytes, "NSObject");
				bytes.AddRange(new byte[] { 0x00, 0x85, 0x92, 0x84, 0x84, 0x84 });
				AddSharedString(bytes, "NSMutableString");
				bytes.AddRange(new byte[] { 0x01, 0x84, 0x84 });
				AddSharedString(bytes, "NSString");
				bytes.AddRange(new byte[] { 0x01, 0x95, 0x84, 0x01, 0x2b });
				string value = this.text.ToString();
				byte[] utf8 = Encoding.UTF8.GetBytes(value);
				AddInteger(bytes, utf8.Length);
				bytes.AddRange(utf8);
				bytes.AddRange(new byte[] { 0x86, 0x84, 0x02, 0x69, 0x49, 0x01 });
				// The run's length counts UTF-16 characters.
				AddInteger(bytes, value.Length);
				bytes.AddRange(new byte[] { 0x92, 0x84, 0x84, 0x84 });
				AddSharedString(bytes, "NSDictionary");
				bytes.AddRange(new byte[] { 0x00, 0x95, 0x84, 0x01, 0x69, 0x01, 0x92, 0x84, 0x98, 0x98 });
				byte[] key = Encoding.ASCII.GetBytes("__kIMMessagePartAttributeName");
				AddInteger(bytes, key.Length);
				bytes.AddRange(key);
				bytes.AddRange(new byte[] { 0x86, 0x92, 0x84, 0x84, 0x84 });
				AddSharedString(bytes, "NSNumber");
				bytes.AddRange(new byte[] { 0x00, 0x84, 0x84 });
				AddSharedString(bytes, "NSValue");
				bytes.AddRange(new byte[] { 0x00, 0x95, 0x84, 0x01, 0x2a, 0x84, 0x9b, 0x9b, 0x00, 0x86, 0x86, 0x86 });
				return bytes.ToArray();
			}
		}

		static void AddSharedString(List<byte> bytes, string value)
		{
			byte[] data = Encoding.ASCII.GetBytes(value);
			AddInteger(bytes, data.Length);
			bytes.AddRange(data);
		}

		/// <summary>
		/// Up to 127 in one byte, else 0x81 and two little-endian bytes, else 0x82 and four.
		/// </summary>
		static void AddInteger(List<byte> bytes, int value)
		{
			if (value > 0x7fff)
			{
				bytes.Add(0x82);
				bytes.AddRange(BitConverter.GetBytes(value));
			}
			else if (value > 0x7f)
			{
				bytes.Add(0x81);
				bytes.AddRange(BitConverter.GetBytes((short)value));
			}
			else
			{
				bytes.Add((byte)value);
			}
		}
	}

	/// <summary>
	/// Reads a typedstream ("streamtyped") archive, as NSArchiver writes it, and gathers the
	/// strings it holds (the NSString contents, in order). Reading stops at the first thing it
	/// cannot read; the strings read until then are kept.
	/// </summary>
	internal class NSUnarchiver
	{
		const int New = -124;       // 0x84
		const int Nil = -123;       // 0x85
		const int End = -122;       // 0x86
		const int FirstRef = -110;  // 0x92

		private readonly List<string> strings = new List<string>();
		private readonly List<string> sharedStrings = new List<string>();
		private readonly List<object> objects = new List<object>();
		private BinaryReader reader;

		public NSUnarchiver(byte[] data)
		{
			if (data == null)
			{
				return;
			}
			try
			{
				using (this.reader = new BinaryReader(new MemoryStream(data)))
				{
					this.reader.ReadByte();                         // stream version
					this.reader.ReadBytes(ReadInteger());           // "streamtyped"
					ReadInteger();                                  // system version
					while (this.reader.BaseStream.Position < this.reader.BaseStream.Length)
					{
						ReadGroup(ReadSharedString());
					}
				}
			}
			catch (Exception ex) when (ex is EndOfStreamException || ex is InvalidDataException || ex is ArgumentException)
			{
			}
		}

		public IList<string> Strings
		{
			get { return this.strings; }
		}

		int ReadTag()
		{
			return (sbyte)this.reader.ReadByte();
		}

		int ReadInteger()
		{
			return ReadInteger(ReadTag());
		}

		int ReadInteger(int tag)
		{
			switch (tag)
			{
				case -127: // 0x81
					return this.reader.ReadInt16();
				case -126: // 0x82
					return this.reader.ReadInt32();
			}
			return tag;
		}

		string ReadSharedString()
		{
			int tag = ReadTag();
			if (tag == Nil)
			{
				return null;
			}
			if (tag == New)
			{
				int length = ReadInteger();
				if (length < 0)
				{
					throw new InvalidDataException();
				}
				string value = Encoding.UTF8.GetString(this.reader.ReadBytes(length));
				this.sharedStrings.Add(value);
				return value;
			}
			return this.sharedStrings[ReadInteger(tag) - FirstRef];
		}

		object ReadReference(int tag)
		{
			return this.objects[ReadInteger(tag) - FirstRef];
		}

		/// <summary>
		/// The values of one type encoding, such as "@", "i", "iI" or "+".
		/// </summary>
		void ReadGroup(string encoding)
		{
			if (encoding == null)
			{
				throw new InvalidDataException();
			}
			foreach (char c in encoding)
			{
				switch (TypeOf(c))
				{
					case NSValueType.ID:
						ReadObject();
						break;
					case NSValueType.CLASS:
						ReadClass();
						break;
					case NSValueType.SEL:
						ReadSharedString();
						break;
					case NSValueType.PTR:
						ReadCString();
						break;
					case NSValueType.STRING:
						int length = ReadInteger();
						if (length < 0)
						{
							throw new InvalidDataException();
						}
						this.strings.Add(Encoding.UTF8.GetString(this.reader.ReadBytes(length)));
						break;
					case NSValueType.CHAR:
					case NSValueType.SHORT:
					case NSValueType.INT:
					case NSValueType.LONG:
						ReadInteger();
						break;
					case NSValueType.FLOAT:
					case NSValueType.DOUBLE:
						int tag = ReadTag();
						if (tag == -125) // 0x83: the value follows as float or double
						{
							this.reader.ReadBytes(c == 'f' ? 4 : 8);
						}
						else
						{
							ReadInteger(tag);
						}
						break;
					default:
						throw new InvalidDataException();
				}
			}
		}

		static NSValueType TypeOf(char c)
		{
			switch (c)
			{
				case '@': return NSValueType.ID;
				case '#': return NSValueType.CLASS;
				case ':': return NSValueType.SEL;
				case '*': return NSValueType.PTR;
				case '+': return NSValueType.STRING;
				case 'c': case 'C': return NSValueType.CHAR;
				case 's': case 'S': return NSValueType.SHORT;
				case 'i': case 'I': return NSValueType.INT;
				case 'l': case 'L': case 'q': case 'Q': return NSValueType.LONG;
				case 'f': return NSValueType.FLOAT;
				case 'd': return NSValueType.DOUBLE;
			}
			return NSValueType.NONE;
		}

		/// <summary>
		/// A C string: new (a shared string, remembered as an object), nil, or a reference.
		/// </summary>
		void ReadCString()
		{
			int tag = ReadTag();
			if (tag == New)
			{
				this.objects.Add(ReadSharedString());
			}
			else if (tag != Nil)
			{
				ReadReference(tag);
			}
		}

		/// <summary>
		/// A class: new (its name, version and superclass), nil, or a reference.
		/// </summary>
		void ReadClass()
		{
			int tag = ReadTag();
			if (tag == New)
			{
				string name = ReadSharedString();
				ReadInteger();
				this.objects.Add(name);
				ReadClass();
			}
			else if (tag != Nil)
			{
				ReadReference(tag);
			}
		}

		/// <summary>
		/// An object: new (its class, then groups of values up to the end mark), nil, or a
		/// reference.
		/// </summary>
		void ReadObject()
		{
			int tag = ReadTag();
			if (tag == New)
			{
				this.objects.Add(null);
				ReadClass();
				while ((tag = ReadTag()) != End)
				{
					this.reader.BaseStream.Position--;
					ReadGroup(ReadSharedString());
				}
			}
			else if (tag != Nil)
			{
				ReadReference(tag);
			}
		}
	}
}
