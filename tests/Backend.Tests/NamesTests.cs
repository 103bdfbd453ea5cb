using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using ZALRELIN.Common;
using ZALRELIN.Device;
using ZALRELIN.Device.Base;

namespace ZALRELIN.Tests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so every test starts in en-US and Dispose puts
	/// back the culture seen before it, including after the zh-CN switch in the name-order test.
	/// </summary>
	public class NamesTests : IDisposable
	{
		readonly CultureInfo uiCulture = CultureInfo.CurrentUICulture;

		class Person : IContact
		{
			public string Prefix { get; set; }
			public string GivenName { get; set; }
			public string MiddleName { get; set; }
			public string FamilyName { get; set; }
			public string Suffix { get; set; }
		}

		public NamesTests()
		{
			// Name order follows the UI culture: under zh-CN a Latin name comes out family-first.
			// Fixing en-US keeps the other results independent of the machine.
			CultureInfo.CurrentUICulture = new CultureInfo("en-US");
		}

		public void Dispose()
		{
			// CurrentUICulture belongs to the thread, so it is restored here or later tests on a
			// reused thread would inherit en-US or zh-CN.
			CultureInfo.CurrentUICulture = uiCulture;
		}

		[Fact]
		public void ContactNameBuildsTheFullNameFromItsParts()
		{
			var name = new ContactName(null, "John", "Q", "Smith", "Dr", "Jr");
			Assert.Equal("Dr John Q Smith Jr", name.Full);
			// Setting Full replaces the composed name rather than re-splitting it.
			name.Full = "Johnny";
			Assert.Equal("Johnny", name.Full);

			var person = new Person { Prefix = "Dr", GivenName = "John", FamilyName = "Smith" };
			// The compare form puts the family name before the given name, unlike Full above,
			// which ends with "Smith Jr".
			Assert.Equal("Dr Smith John", person.GetFullNameForCompare());
		}

		[Fact]
		public void NameOrderPutsTheLastNameFirstForCJKOrReverse()
		{
			// Two Han parts give family-first with no space: "王" + "伟".
			Assert.Equal("王伟", new ContactName("", "伟", "王").Full);
			Assert.Equal("Smith John", ContactName.GetFullName("John", "", "Smith", "", "", true, NameOrder.Reverse));
			// A CJK given name alone puts the family name first even with NameOrder.Normal. The
			// parts are still joined by a space.
			Assert.Equal("Smith 伟", ContactName.GetFullName("伟", "", "Smith", "", "", false, NameOrder.Normal));
			CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
			// Under zh-CN even a Latin name is family-first.
			Assert.Equal("Smith John", new ContactName(null, "John", "Smith").Full);
		}

		[Fact]
		public void LabelsMapBothWays()
		{
			Assert.Equal(PropertyLabelId.Homefax, PropertyLabelMapping.GetLabelId("home fax"));
			Assert.Equal(PropertyLabelId.Otherfax, PropertyLabelMapping.GetLabelId("_$!<OtherFAX>!$_"));
			// Upper-case "HOME" maps only when the second argument is true.
			Assert.Equal(PropertyLabelId.Unknown, PropertyLabelMapping.GetLabelId("HOME"));
			Assert.Equal(PropertyLabelId.Home, PropertyLabelMapping.GetLabelId("HOME", true));
			Assert.Equal("iPhone", PropertyLabelMapping.GetLabelName(PropertyLabelId.iPhone));
			// Unknown has no name of its own and falls back to "other".
			Assert.Equal("other", PropertyLabelMapping.GetLabelName(PropertyLabelId.Unknown));
			Assert.True(PropertyLabelMapping.IsPreset(PropertyLabelId.Parent));
			Assert.False(PropertyLabelMapping.IsPreset(PropertyLabelId.Radio));
		}

		[Fact]
		public void IMServicesMapToLabelsIncludingICQ()
		{
			Assert.Equal(PropertyLabelId.ICQ, IMServiceMapping.GetLabelType("ICQ"));
			Assert.Equal("ICQ", IMServiceMapping.GetLabel(PropertyLabelId.ICQ));
			Assert.Equal("icq", IMServiceMapping.GetIMService(PropertyLabelId.ICQ));
			Assert.Equal(PropertyLabelId.Unknown, IMServiceMapping.GetLabelType("telegram"));
			// A label that is not an IM service gives no service string, not "other".
			Assert.Null(IMServiceMapping.GetIMService(PropertyLabelId.Home));
			Assert.Equal(PropertyLabelId.Parent, IMServiceMapping.GetLabelId("parent"));
			Assert.Equal("parent", IMServiceMapping.GetLabelName(PropertyLabelId.Parent));
			// Mobile is not in the IM mapping, so its name falls back to "other".
			Assert.Equal("other", IMServiceMapping.GetLabelName(PropertyLabelId.Mobile));
		}

		[Fact]
		public void CStrDateReadsOnlyTheExactFormAsLocalTime()
		{
			Assert.Equal(new DateTime(2015, 3, 7, 14, 5, 9, DateTimeKind.Local), CStrDate.ToDateTime("2015-03-07 14:05:09"));
			// Anything but the exact "yyyy-MM-dd HH:mm:ss" form gives default(DateTime) instead of
			// throwing.
			Assert.Equal(new DateTime(), CStrDate.ToDateTime("2015-3-7 14:05"));

			// The trailing NUL ends the C string that CStrDate reads from the pointer.
			byte[] bytes = Encoding.UTF8.GetBytes("2020-12-31 23:59:58\0");
			IntPtr ptr = Marshal.AllocHGlobal(bytes.Length);
			try
			{
				Marshal.Copy(bytes, 0, ptr, bytes.Length);
				var value = new CStrDate(ptr);
				Assert.False(value.IsNullOrEmpty());
				Assert.Equal(new DateTime(2020, 12, 31, 23, 59, 58), (DateTime)value);
				Assert.True(new CStrDate(IntPtr.Zero).IsNullOrEmpty());
				Assert.Equal(new DateTime(), (DateTime)new CStrDate(IntPtr.Zero));
			}
			finally
			{
				// AllocHGlobal memory is unmanaged and is freed even when an assertion throws.
				Marshal.FreeHGlobal(ptr);
			}
		}

		[Fact]
		public void ThreadNumbersGiveTheirNumbersAndNames()
		{
			var list = new MsgNumberList();
			list.Add(new[] { "+15551234567", "bob@example.com" }, new[] { "us" });
			list.Add(7, "10086", "Service");
			IMsgNumberList numbers = list;
			// ToNumbers flattens every entry in insertion order, so index 2 is the number added
			// with an id and a name.
			Assert.Equal(new[] { "+15551234567", "bob@example.com", "10086" }, numbers.ToNumbers());
			var names = numbers.ToNames();
			Assert.Equal(7, names[2].Id);
			Assert.Equal("Service", names[2].Name);
		}

		[Fact]
		public void NumbersCanonicalizeByRegion()
		{
			string canonical, entered, country;
			new MsgNumber("(555) 123-4567", "(555) 123-4567", null).GetAll("us", out canonical, out entered, out country);
			Assert.Equal("+15551234567", canonical);
			Assert.Equal("(555) 123-4567", entered);
			Assert.Equal("us", country);

			// A number with its own +86 prefix keeps country "cn" despite the "us" default region.
			new MsgNumber("+86 138 0013 8000", null, null).GetAll("us", out canonical, out entered, out country);
			Assert.Equal("+8613800138000", canonical);
			Assert.Equal("cn", country);
		}

		[Fact]
		public void EpochsConvertBothWays()
		{
			// 86400 s is one day after 2001-01-01, so the result is 2001-01-02.
			Assert.Equal(new DateTime(2001, 1, 2, 0, 0, 0, DateTimeKind.Utc), DateTimeUtils.DateTimeFrom2001(86400, DateTimeKind.Utc));
			// 1500 ms after 1970 is 00:00:01.500. The result is converted to UTC before comparing.
			Assert.Equal(new DateTime(1970, 1, 1, 0, 0, 1, 500, DateTimeKind.Utc), DateTimeUtils.DateTimeFrom1970M(1500).ToUniversalTime());
			// 978307200 s lies between the 1970 and 2001 epochs: 31 years with 8 leap days make
			// 11323 days of 86400 s.
			Assert.Equal(978307200.0, new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToEpoch1970());
			// Without a kind the value is local, and it still round-trips to the same 2001
			// seconds.
			DateTime local = DateTimeUtils.DateTimeFrom2001(600000000);
			Assert.Equal(600000000.0, local.ToEpoch2001());
		}
	}
}
