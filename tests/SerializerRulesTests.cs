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
}
