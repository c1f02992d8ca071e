/*
 * Round-trip tests for SimpleXmlSerializer: a refused field type, profile strings that are empty
 * or non-ASCII, values of many kinds, and numbers written under a culture that uses a decimal
 * comma. Round trips go through a file or a memory stream, and the culture test writes in a
 * separate AppDomain.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Threading;
using Cavemen;
using Cavemen.Engine;
using Xunit;

public class SerializerRulesTests
{
	public class Placed
	{
		/// <summary>
		/// A System.Drawing.Point field, which the serializer must refuse.
		/// </summary>
		public Point At = new Point(1, 2);
	}

	[Fact]
	public void ATypeWithoutFieldsIsRefused()
	{
		Assert.Throws<NotSupportedException>(delegate { SimpleXmlSerializer.Serialize(new Placed(), new MemoryStream()); });
	}

	[Fact]
	public void ProfileKeepsEmptyAndNonAsciiCampaignNames()
	{
		string path = Path.Combine(Path.GetTempPath(), "Profile " + Guid.NewGuid().ToString("N") + ".xml");
		CPlayerProfileConfig profile = new CPlayerProfileConfig();
		// One campaign has an empty name and the other a name with a non-ASCII letter; both names
		// and GUIDs must survive the file.
		profile.ActiveCampaigns = new CPlayerCampaignProgress[] { new CPlayerCampaignProgress("", "first"), new CPlayerCampaignProgress("Höhle", "second") };
		SimpleXmlSerializer.Serialize(profile, path);

		CPlayerProfileConfig loaded = (CPlayerProfileConfig)SimpleXmlSerializer.Deserialize(path);
		File.Delete(path);
		Assert.Equal(new string[] { "", "first", "Höhle", "second" }, new string[] { loaded.ActiveCampaigns[0].Name, loaded.ActiveCampaigns[0].GUID, loaded.ActiveCampaigns[1].Name, loaded.ActiveCampaigns[1].GUID });
	}

	[Flags]
	public enum Sides { None = 0, Left = 1, Right = 2 }

	public struct Spot { public int X; public int Y; }

	public class Named
	{
		public string Name;
		public Named(string name) { Name = name; }
	}

	public class Holder
	{
		public object Boxed;
		public object[] Items;
		public string[] Texts;
		public Sides Both;
		public Sides Undefined;
		public Spot At;
		public Named Owner;
	}

	[Fact]
	public void ValuesOfEveryKindRoundTrip()
	{
		// Covers a boxed double, a mixed object array, a string array with an empty and a null
		// entry, a flags combination, an enum value 8 with no named member, a struct, and a class
		// with no parameterless constructor.
		Holder holder = new Holder();
		holder.Boxed = 2.5;
		holder.Items = new object[] { 3, "a", Sides.Left, "" };
		holder.Texts = new string[] { "", null, "b" };
		holder.Both = Sides.Left | Sides.Right;
		holder.Undefined = (Sides)8;
		holder.At.X = 4;
		holder.At.Y = 5;
		holder.Owner = new Named("Ugg");
		MemoryStream stream = new MemoryStream();
		SimpleXmlSerializer.Serialize(holder, stream);
		stream.Position = 0;

		Holder loaded = (Holder)SimpleXmlSerializer.Deserialize(stream);
		Assert.Equal(2.5, loaded.Boxed);
		Assert.Equal(holder.Items, loaded.Items);
		Assert.Equal(holder.Texts, loaded.Texts);
		Assert.Equal(new Sides[] { Sides.Left | Sides.Right, (Sides)8 }, new Sides[] { loaded.Both, loaded.Undefined });
		Assert.Equal(new int[] { 4, 5 }, new int[] { loaded.At.X, loaded.At.Y });
		Assert.Equal("Ugg", loaded.Owner.Name);
	}

	[Fact]
	public void NumbersWrittenUnderACommaCultureReadBack()
	{
		// A separate AppDomain keeps the culture change away from the test's own thread; the bytes
		// come back through SetData and GetData.
		AppDomain domain = AppDomain.CreateDomain("Comma culture", null, AppDomain.CurrentDomain.SetupInformation);
		try
		{
			domain.DoCallBack(WriteUnderCommaCulture);
			// Reading under the test's culture must still give 1.5 from text written with a comma
			// culture.
			Assert.Equal(1.5, SimpleXmlSerializer.Deserialize(new MemoryStream((byte[])domain.GetData("xml"))));
		}
		finally
		{
			AppDomain.Unload(domain);
		}
	}

	static void WriteUnderCommaCulture()
	{
		// de-DE formats 1.5 with a decimal comma.
		Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
		MemoryStream stream = new MemoryStream();
		SimpleXmlSerializer.Serialize(1.5, stream);
		AppDomain.CurrentDomain.SetData("xml", stream.ToArray());
	}
}
