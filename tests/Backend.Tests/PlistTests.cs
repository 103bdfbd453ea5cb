/*
 * Tests of the property list layer: PlistHelper's object mapping, the NSDictionary TryGet and
 * CheckAdd rules, keyed archive decoding and typed stream text. Each test instance gets its own
 * temporary folder, made in the constructor and deleted with all its contents by Dispose, since
 * xUnit builds a new instance for every test. Archive builds a small keyed archive by hand, and
 * the decoding tests rely on its object indexes.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using Xunit;
using ZALRELIN.Device.Base;
using ZALRELIN.Serialization;

namespace ZALRELIN.Tests
{
	public class PlistTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance keeps parallel or repeated runs from sharing files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "plisttest-" + Guid.NewGuid().ToString("N"));

		public class Store
		{
			public int version;
			public DateTime modified;
			public Entry[] items;
		}

		public class Entry
		{
			/// <summary>
			/// Entry.name is stored under the key $name, which the round-trip test checks in the
			/// saved file.
			/// </summary>
			[XmlElement("$name")]
			public string name;
			public double level;
			public bool on;
		}

		public PlistTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		[Theory]
		[InlineData(NSPropertyListFormat.Binary, "bplist")]
		[InlineData(NSPropertyListFormat.XmlFormat_v1_0, "<?xml")]
		public void PlistHelperWritesAndReadsBackAnObject(NSPropertyListFormat format, string header)
		{
			// The sub folder does not exist yet, so SavePList has to create it for the save to
			// succeed.
			string path = Path.Combine(dir, "sub", "store.plist");
			var when = new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc);
			// Entry b keeps the defaults level 0 and on false, so the defaults must round-trip
			// too.
			var store = new Store { version = 3, modified = when, items = new[] { new Entry { name = "a", level = 1.5, on = true }, new Entry { name = "b" } } };

			Assert.True(new PlistHelper().SavePList(path, store, format));
			Assert.StartsWith(header, Encoding.ASCII.GetString(File.ReadAllBytes(path), 0, header.Length));

			Store back;
			Assert.True(new PlistHelper().LoadPList(path, out back));
			Assert.Equal(3, back.version);
			// Compared in UTC, since the loaded value may come back in another DateTimeKind.
			Assert.Equal(when, back.modified.ToUniversalTime());
			Assert.Equal(new[] { "a", "b" }, Array.ConvertAll(back.items, e => e.name));
			Assert.Equal(1.5, back.items[0].level);
			Assert.True(back.items[0].on);
			// The key is the [XmlElement] name; the null field is left out.
			var dict = NSDictionary.FromFile(path).TryGetArray("items")[1] as NSDictionary;
			Assert.Equal("b", dict.TryGetString("$name"));
			Assert.False(dict.ContainsKey("name"));

			// A missing file gives null from the generic LoadPList rather than an exception.
			Assert.Null(new PlistHelper().LoadPList<Store>(Path.Combine(dir, "missing.plist")));
		}

		[Fact]
		public void TryGetRules()
		{
			var dict = new NSDictionary();
			dict["n"] = 7;
			dict["s"] = "text";
			dict.AddArray("list", "x");
			// The checks run on a binary round trip, so they see values as the parser builds them,
			// not the objects stored above.
			var back = NSDictionary.FromData(dict.GetBytes(NSPropertyListFormat.Binary), NSPropertyListFormat.Binary);

			// Missing key and another kind of value give the default.
			Assert.Equal(-1, back.TryGetValue("none", -1));
			Assert.Null(back.TryGetString("none"));
			// n holds a number, so asking for a string gives the default d; in the same way s is
			// not a number and list is not a dictionary.
			Assert.Equal("d", back.TryGetString("n", "d"));
			Assert.Equal(0, back.TryGetValue("s", 0));
			Assert.Null(back.TryGetDict("list", null));
			// Numbers convert between numeric types.
			Assert.Equal(7L, back.TryGetValue("n", 0L));
			Assert.Equal(7.0, back.TryGetValue("n", 0.0));
			string key;
			Assert.True(back.TryFindKey("text", out key));
			Assert.Equal("s", key);
			// CheckAdd keeps what is there and replaces another kind.
			Assert.Same(back.TryGetArray("list"), back.CheckAddArray("list"));
			// s holds a string, so CheckAddArray replaces it with a new, empty array.
			Assert.Empty(back.CheckAddArray("s"));

			Assert.Null(NSDictionary.FromFile(Path.Combine(dir, "missing.plist")));
			// A top-level array parses with content type NSArray and no dictionary.
			var array = NSPropertyList.FromData(new NSPropertyList(new NSArray(new[] { "a" })).GetBytes(NSPropertyListFormat.Xml));
			Assert.Equal(NSDataType.NSArray, array.ContectType);
			Assert.Null(array.ContentDict);
		}

		/// <summary>
		/// Objects land at fixed indexes: 0 is $null, 1 the CLocalInfo dictionary that $top root
		/// points to, 2 the string wxid_1, 3 the nick string object, 4 the class entry and 5 the
		/// NSMutableString class. CurUsrName points at 2, LastNickName at 3 and LastPhoneNumber at
		/// 0, the null object.
		/// </summary>
		static NSDictionary Archive(string className)
		{
			var archive = new NSDictionary();
			archive["$archiver"] = "NSKeyedArchiver";
			archive["$version"] = 100000;
			archive.AddDict("$top")["root"] = new NSUID(1);
			NSArray objects = archive.AddArray("$objects", "$null");
			NSDictionary info = objects.AddDict();
			info["$class"] = new NSUID(4);
			info["CurUsrName"] = new NSUID(2);
			info["LastNickName"] = new NSUID(3);
			info["LastPhoneNumber"] = new NSUID(0);
			objects.Add("wxid_1");
			NSDictionary nick = objects.AddDict();
			nick["$class"] = new NSUID(5);
			nick["NS.string"] = "Bob";
			NSDictionary cls = objects.AddDict();
			cls["$classname"] = className;
			cls.AddArray("$classes", className, "NSObject");
			NSDictionary strCls = objects.AddDict();
			strCls["$classname"] = "NSMutableString";
			return archive;
		}

		[Fact]
		public void KeyedArchiveDecodesIntoCLocalInfo()
		{
			string path = Path.Combine(dir, "LocalInfo.data");
			Archive("CLocalInfo").Save(path, NSPropertyListFormat.Xml);
			// The same archive is decoded from an XML file and from binary bytes, so both readers
			// are covered.
			var fromXml = NSCoderHelper.DecodeObject<CLocalInfo>(NSKeyedArchiver.FromFile(path), "root");
			var fromBinary = NSCoderHelper.DecodeObject<CLocalInfo>(NSKeyedArchiver.FromData(Archive("CLocalInfo").GetBytes(NSPropertyListFormat.Binary)), "root");

			foreach (var info in new[] { fromXml, fromBinary })
			{
				Assert.Equal("wxid_1", info.CurUsrName);
				Assert.Equal("Bob", info.LastNickName);
				Assert.Null(info.LastPhoneNumber);   // "$null"
				Assert.Null(info.LastUserName);      // key missing
			}

			// An archived object of another class is not decoded.
			Assert.Null(NSCoderHelper.DecodeObject<CLocalInfo>(NSKeyedArchiver.FromData(Archive("CUsrInfo").GetBytes(NSPropertyListFormat.Binary)), "root"));
			// A missing file must also end in null rather than throw.
			Assert.Null(NSCoderHelper.DecodeObject<CLocalInfo>(NSKeyedArchiver.FromFile(Path.Combine(dir, "missing")), "root"));
		}

		[Fact]
		public void KeyedArchiveDecodesDictionaries()
		{
			var archive = Archive("CLocalInfo");
			NSArray objects = archive.TryGetArray("$objects");
			// members lands at index 6 and its class dictionary at 7, the index Add returns; keys
			// UID 2 and objects UID 3 pair wxid_1 with the string object Bob.
			NSDictionary members = objects.AddDict();
			members["$class"] = new NSUID(objects.Add(new NSDictionary { { "$classname", "NSDictionary" } }));
			members.AddArray("NS.keys", new NSUID(2));
			members.AddArray("NS.objects", new NSUID(3));
			// root moves from the CLocalInfo object to the dictionary, so the decoded root maps
			// wxid_1 to Bob.
			archive.TryGetDict("$top", null)["root"] = new NSUID(objects.IndexOf(members));

			var root = NSKeyedArchiver.FromData(archive.GetBytes(NSPropertyListFormat.Binary)).DecodeObject<NSDictionary>("root");
			Assert.Equal("Bob", root.TryGetString("wxid_1"));
		}

		[Fact]
		public void TypedStreamTextReadsBack()
		{
			var archiver = new NSArchiver();
			archiver.Add("héllo");
			// The unarchived strings are the added text, with its accented letter intact, followed
			// by the attribute name the archiver writes.
			Assert.Equal(new[] { "héllo", "__kIMMessagePartAttributeName" }, new NSUnarchiver(archiver.GetAttributeBody).Strings);
		}
	}
}
