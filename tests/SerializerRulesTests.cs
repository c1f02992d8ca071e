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
		profile.ActiveCampaigns = new CPlayerCampaignProgress[] { new CPlayerCampaignProgress("", "first"), new CPlayerCampaignProgress("Höhle", "second") };
		SimpleXmlSerializer.Serialize(profile, path);

		CPlayerProfileConfig loaded = (CPlayerProfileConfig)SimpleXmlSerializer.Deserialize(path);
		File.Delete(path);
		Assert.Equal(new string[] { "", "first", "Höhle", "second" }, new string[] { loaded.ActiveCampaigns[0].Name, loaded.ActiveCampaigns[0].GUID, loaded.ActiveCampaigns[1].Name, loaded.ActiveCampaigns[1].GUID });
	}
}
