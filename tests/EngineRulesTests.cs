/*
 * Unit tests of engine pieces that run without the game loop: animation frame and event timing in
 * both directions, bit-surface and bounding-box collision, bit writing, bitmap finalization and
 * transparent drawing, pak archives, compression and archived file streams. The Animation helper
 * builds an animation config in memory and feeds it bitmaps through a loader delegate that records
 * each bitmap it creates. Tests then compare the shown frame by reference with the recorded list.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using Cavemen.Engine;
using Xunit;

public class EngineRulesTests
{
	/// <summary>An animation whose frames are the bitmaps added to frames, in order, played from its start.</summary>
	static AnimationInstance Animation(float totalTime, float[] frameTimes, float[] eventTimes, AnimationDirection direction, ArrayList frames)
	{
		// Key frame names stay null because the loader delegate ignores them, and each event id
		// equals its index, so raised lists event indices.
		AnimationResource.AnimationResourceConfig config = new AnimationResource.AnimationResourceConfig();
		config.TotalTime = totalTime;
		config.KeyFrames = new string[frameTimes.Length];
		config.KeyFrameTimes = frameTimes;
		config.Events = new int[eventTimes.Length];
		for (int i = 0; i < eventTimes.Length; i++)
			config.Events[i] = i;
		config.EventTimes = eventTimes;
		AnimationInstance animation = new AnimationInstance();
		animation.AnimationResource = new AnimationResource(config, delegate { CBitmap frame = new CBitmap(1, 1); frames.Add(frame); return frame; });
		animation.Direction = direction;
		// Play is called here, so each test's first Update already advances from the start.
		animation.Play();
		return animation;
	}

	[Fact]
	public void ForwardAnimationShowsEachFrameAndRaisesEachEventOnlyOnceItsTimeIsReached()
	{
		ArrayList frames = new ArrayList();
		ArrayList raised = new ArrayList();
		AnimationEventHandler handler = delegate (int id) { raised.Add(id); };
		AnimationInstance animation = Animation(4.0f, new float[] { 0.0f, 1.0f, 2.0f, 3.0f }, new float[] { 1.0f, 1.25f, 3.0f }, AnimationDirection.Forward, frames);
		CBitmap frame;

		// At 1.125 the frame is 1, covering [1,2); event 0 at 1.0 has been passed, while event 1
		// at 1.25 has not.
		animation.Update(1.125f, handler, out frame);	// time 1.125
		Assert.Same(frames[1], frame);
		Assert.Equal(new object[] { 0 }, raised.ToArray());
		// At 2.125 the frame is 2, and event 1 at 1.25 is now raised; event 2 at 3.0 is still
		// ahead.
		animation.Update(1.0f, handler, out frame);		// time 2.125
		Assert.Same(frames[2], frame);
		Assert.Equal(new object[] { 0, 1 }, raised.ToArray());
	}

	[Fact]
	public void BackwardAnimationShowsEachFrameForItsOwnDurationAndRaisesEventsOnlyOnceReached()
	{
		ArrayList frames = new ArrayList();
		ArrayList raised = new ArrayList();
		AnimationEventHandler handler = delegate (int id) { raised.Add(id); };
		// Frames 0 [0,0.5), 1 [0.5,2), 2 [2,4].
		AnimationInstance animation = Animation(4.0f, new float[] { 0.0f, 0.5f, 2.0f }, new float[] { 1.0f, 2.75f, 3.0f }, AnimationDirection.Backward, frames);
		CBitmap frame;

		// Backward play starts at the total time 4, so 4 - 2.5 = 1.5, in frame 1; events at 3.0
		// and 2.75 are crossed in that order, giving ids 2 then 1.
		animation.Update(2.5f, handler, out frame);		// time 1.5
		Assert.Same(frames[1], frame);
		Assert.Equal(new object[] { 2, 1 }, raised.ToArray());
		// Moving on to 1.25 crosses no event time, so nothing new is raised.
		animation.Update(0.25f, handler, out frame);	// time 1.25
		Assert.Same(frames[1], frame);
		Assert.Equal(new object[] { 2, 1 }, raised.ToArray());
		// At 0.25 play is in frame 0 and event 0 at 1.0 has been crossed.
		animation.Update(1.0f, handler, out frame);		// time 0.25
		Assert.Same(frames[0], frame);
		Assert.Equal(new object[] { 2, 1, 0 }, raised.ToArray());
	}

	[Fact]
	public void ABoxCollidesWithTheBitSurfaceWhenOnlyItsBottomRowOverlaps()
	{
		BitSurface surface = new BitSurface(new Size(20, 20));
		// A single set pixel at column 5, row 9.
		surface.FillRect(new Rectangle(5, 9, 1, 1), true, BitSurface.SET);
		BitSurfaceCollisionDomain domain = new BitSurfaceCollisionDomain(surface);

		// A 10x10 box from the origin covers rows 0 to 9 and so reaches row 9; a 10x9 box stops at
		// row 8.
		Assert.True(domain.CollideWithBoundingBox(new BoundingBox(new Point(0, 0), new Size(10, 10))));
		Assert.False(domain.CollideWithBoundingBox(new BoundingBox(new Point(0, 0), new Size(10, 9))));
	}

	[Fact]
	public void APointOffTheBitSurfaceNeverCollides()
	{
		BitSurface surface = new BitSurface(new Size(8, 2));
		surface.FillRect(new Rectangle(0, 1, 1, 1), true, BitSurface.SET);
		BitSurfaceCollisionDomain domain = new BitSurfaceCollisionDomain(surface);

		Assert.True(domain.CollideWithPoint(new Point(0, 1)));
		// x 8 equals the surface width, so it is one past the last column; y 5 lies below its two
		// rows.
		Assert.False(domain.CollideWithPoint(new Point(8, 0)));
		Assert.False(domain.CollideWithPoint(new Point(0, 5)));
	}

	[Fact]
	public void ThirtyTwoBitValuesAreWrittenWhole()
	{
		MemoryStream stream = new MemoryStream();
		BitWriter writer = new BitWriter(stream);
		// The expected bytes put the most significant bit first: 0x80000001 becomes 80 00 00 01
		// and -2 becomes FF FF FF FE.
		writer.WriteBits(unchecked((int)0x80000001), 32);
		writer.WriteBits(-2, 32);
		writer.Flush();
		Assert.Equal(new byte[] { 0x80, 0, 0, 1, 0xFF, 0xFF, 0xFF, 0xFE }, stream.ToArray());
	}

	[Fact]
	public void BoxesSweepingAlongAnEdgeTheyTouchDoNotCollide()
	{
		// The caveman covers 0..9 on both axes, the floor's top row is 10 and the wall's left
		// column is 10, so both only touch him.
		BoundingBox caveman = new BoundingBox(new Point(0, 0), new Size(10, 10));
		BoundingBox floor = new BoundingBox(new Point(-20, 10), new Size(100, 10));
		BoundingBox wall = new BoundingBox(new Point(10, -20), new Size(10, 100));
		float time;
		BoundingBoxSide side;

		// Walking on the floor, and falling beside the wall.
		Assert.False(caveman.CollideWithBoxSweep(new Point(0, 0), new Point(5, 0), floor, out time, out side));
		Assert.False(caveman.CollideWithBoxSweep(new Point(0, 0), new Point(0, 5), wall, out time, out side));
		// Falling onto the floor, and walking into the wall.
		Assert.True(caveman.CollideWithBoxSweep(new Point(0, 0), new Point(0, 5), floor, out time, out side));
		// Moving into a touching box collides at once, at sweep time 0.
		Assert.Equal(0.0f, time);
		Assert.True(caveman.CollideWithBoxSweep(new Point(0, 0), new Point(5, 0), wall, out time, out side));
		Assert.Equal(0.0f, time);
	}

	[Fact]
	public void ABitmapThatFailsToLoadIsFinalizedQuietly()
	{
		Assert.ThrowsAny<ArgumentException>(delegate { new CBitmap(Path.Combine(Path.GetTempPath(), "no-such-bitmap.png")); });
		// Its finalizer still runs, on the fields the failed constructor left unset; a finalizer
		// that throws ends the game (the test host ignores it, so the finalizer is called here).
		object unloaded = FormatterServices.GetUninitializedObject(typeof(CBitmap));
		typeof(CBitmap).GetMethod("Finalize", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(unloaded, null);
	}

	[Fact]
	public void DrawingAtAPointKeepsTheBitmapsTransparentColour()
	{
		CBitmap target = new CBitmap(4, 4);
		CGraphics g = CGraphics.FromImage(target);
		g.Clear(Color.White);
		CBitmap image = new CBitmap(2, 2);
		for (int x = 0; x < 2; x++)
			for (int y = 0; y < 2; y++)
				image.SetPixel(x, y, Color.Red);
		image.SetPixel(1, 1, Color.Blue);
		// Red becomes transparent, so only the blue pixel at image (1,1) lands on the target, at
		// (2,2); target (1,1) stays white.
		image.SetTransparentColor(Color.Red);
		g.DrawImage(image, 1, 1);
		g.Dispose();

		Assert.Equal(Color.White.ToArgb(), target.GetPixel(1, 1).ToArgb());
		Assert.Equal(Color.Blue.ToArgb(), target.GetPixel(2, 2).ToArgb());
	}

	[Fact]
	public void ReadingFilesFromAnArchiveLeavesTheArchiveClosed()
	{
		// A fixed temp name, so repeated runs pack into the same folder and archive path.
		string folder = Path.Combine(Path.GetTempPath(), "engine-rules-archive");
		string archive = folder + ".pak";
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "a.txt"), "abc");
		ArchiveUtility.Pack(folder, archive, "*", true);
		ArchiveFile file = new ArchiveFile(archive);

		Assert.Equal(3, file.OpenFile("a.txt").Length);
		// 97, 98 and 99 are the ASCII bytes of abc.
		Assert.Equal(new byte[] { 97, 98, 99 }, file.GetFileData("a.txt"));
		// Opening it for writing with no sharing fails while another stream holds it open.
		new FileStream(archive, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Close();
	}

	[Fact]
	public void CompressingIntoAStreamAppendsAfterWhatItHolds()
	{
		byte[] data = new byte[] { 1, 2, 3, 1, 2, 3, 1, 2, 3, 4 };
		MemoryStream packed = new MemoryStream();
		packed.Write(new byte[] { 7, 7, 7 }, 0, 3);
		// Three marker bytes sit ahead of the compressed data, and afterwards the stream position
		// must be at its end.
		CompressionUtility.Compress(new MemoryStream(data), packed, 0);
		Assert.Equal(packed.Length, packed.Position);

		// Skips the three marker bytes so decompression starts at the first compressed byte.
		packed.Position = 3;
		MemoryStream unpacked = new MemoryStream();
		CompressionUtility.Decompress(packed, unpacked, -1);
		Assert.Equal(data, unpacked.ToArray());
	}

	[Fact]
	public void AnArchivedFileStreamReadsFromItsOwnBlock()
	{
		string path = Path.Combine(Path.GetTempPath(), "engine-rules-block.bin");
		File.WriteAllText(path, "0123456789");
		// The first non-public constructor is reached by reflection and given a path, a name, an
		// offset of 3 and a length of 4.
		ConstructorInfo create = typeof(ArchivedFileStream).GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance)[0];
		using (Stream stream = (Stream)create.Invoke(new object[] { path, "block", 3, 4 }))
		{
			Assert.Equal((int)'3', stream.ReadByte());
			stream.Position = 2;
			// Position counts from the block start, so 2 is file offset 3 + 2 = 5.
			Assert.Equal((int)'5', stream.ReadByte());
		}
	}
}
