/*
 * Checks the game's helper scripts on fixed inputs against exact expected strings or values, with
 * no scene or frames. Tests that print read the console through a StringWriter, since OpenURL in
 * the stub prints the URL. The assembly attribute keeps test classes from running at once, because
 * these tests and StoreTests change the same IAP fields and the Console output.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

//the scripts keep static state
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ToolsTests{

	[Fact]
	public void urlAndMailAreEncoded(){
		// Spaces become %20, not +, and the hex after % is lowercase; @ and the newline are
		// escaped too.
		Assert.Equal("a%20b%26c%3dd%40e%0af", ToolBinding.URL("a b&c=d@e\nf"));
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		ToolBinding.mailCompose("me","Hi there","x=1&y");
		Assert.Matches("^open mailto:[^?]+\\?subject=Hi%20there&body=x%3d1%26y$", output.ToString().Trim());
	}

	[Fact]
	public void changeNumberPutsInSeparators(){
		Assert.Equal("999", ToolBinding.changeNumber(999));
		Assert.Equal("100,000", ToolBinding.changeNumber("100000"));
		Assert.Equal("1,234,567", ToolBinding.changeNumber(1234567));
	}

	[Fact]
	public void idIsTheDeviceNumber(){
		string id = ToolBinding.ID();
		Assert.Matches("^Android\\d{6}", id);
		// The 7 letters of "Android" plus 6 digits make 13, followed by the stub's
		// deviceUniqueIdentifier, the machine name; on a machine named "box" the id has 16
		// characters.
		Assert.Equal(13+SystemInfo.deviceUniqueIdentifier.Length, id.Length);
	}

	[Fact]
	public void messagesRoundTrip(){
		playerInfo p = playerInfo.Deserialize(new playerInfo{name = "Ann", id = 3, score = 9, skill = new playerSkill{speed = 2}}.Serialize());
		Assert.Equal(("Ann",3,9,2f), (p.name,p.id,p.score,p.skill.speed));
		shootBallInfo s = shootBallInfo.Deserialize(new shootBallInfo{pos = new Vector3(1,2,3), sta = 4}.Serialize());
		Assert.Equal((new Vector3(1,2,3),4f), (s.pos,s.sta));
		dropGroundInfo d = dropGroundInfo.Deserialize(new dropGroundInfo{whoGetScore = 1, point = new Vector3(0,0,5)}.Serialize());
		Assert.Equal((1,5f), (d.whoGetScore,d.point.z));
	}

	[Fact]
	public void echoKeepsTheLastLines(){
		Do.information = string.Empty;
		Do.echo("hidden");
		Assert.Equal(string.Empty, Do.information);
		for(int i=0;i<Do.len*2;i++){
			Do.echo("line "+i,true);
		}
		string[] kept = Do.information.TrimEnd('\n').Split('\n');
		Assert.InRange(kept.Length, Do.len-1, Do.len);
		Assert.Equal(Enumerable.Range(Do.len*2-kept.Length,kept.Length).Select(i=>"line "+i), kept);
	}

	[Fact]
	public void csvReadsATableAsWideAsItsHeader(){
		// The header sets 3 columns. The quoted "Smith, J" keeps its comma, and empty fields read
		// as null. The 4-field row keeps its slot with every cell null, so "3" lands in row 2 and
		// the table has 3 rows.
		string[,] t = FileCSV.read("id,name,note\n1,\"Smith, J\",\n2,,x,extra\n3,,z\n");
		Assert.Equal((3,3), (FileCSV.length(t,0),FileCSV.length(t,1)));
		Assert.Equal(("1","Smith, J",null), (t[0,0],t[0,1],t[0,2]));
		Assert.Null(t[1,0]);//wider than the header: left out
		Assert.Equal(("3",null,"z"), (t[2,0],t[2,1],t[2,2]));
		Assert.Null(FileCSV.read("id,name\n"));
		string[,] last = FileCSV.read("id,name\n1,a\n2,b");//no newline after the last row
		Assert.Equal((2,"2","b"), (FileCSV.length(last,0),last[1,0],last[1,1]));
	}

	[Fact]
	public void filesAreWrittenReadAndDeleted(){
		string root = Path.Combine(Path.GetTempPath(),Guid.NewGuid().ToString("N"));
		string dir = Path.Combine(root,"a","b");
		FileUtilities.makePath(dir);
		Assert.True(FileUtilities.FolderExists(dir));
		string file = Path.Combine(dir,"f.txt");
		Assert.True(FileUtilities.WriteFile(file,"héllo"));
		Assert.True(FileUtilities.FileExists(file));
		Assert.Equal("héllo", FileUtilities.ReadString(file));
		FileUtilities.WriteFile(file,new byte[0]);
		Assert.Null(FileUtilities.ReadString(file));
		FileUtilities.DeleteFile(file);
		Assert.False(FileUtilities.FileExists(file));
		Directory.Delete(root,true);
		Assert.Equal("a b", FileUtilities.ASCII("aé b"));
		Assert.Null(FileUtilities.ASCII("é"));
	}

	[Fact]
	public void moneyStaysWithinBoundsAndResets(){
		IAP.reset();
		// Money is clamped: 5 minus 10 gives 0, not -5, and adding 1 at moneyMax stays at
		// moneyMax.
		Assert.Equal(5, IAP.moneyChange(5));
		Assert.Equal(0, IAP.moneyChange(-10));
		IAP.moneyChange(IAP.moneyMax);
		Assert.Equal(IAP.moneyMax, IAP.moneyChange(1));
		IAP.baseKit = true;
		IAP.purchaseIDs.Add("g");
		IAP.reset();
		Assert.Equal((0,false,0), (IAP.money,IAP.baseKit,IAP.purchaseIDs.Count));
	}

	[Fact]
	public void mathConverts(){
		Assert.Equal(new Vector3(1,2.5f,0), Math.str2v3("1,2.5"));
		Assert.Equal(Vector3.zero, Math.str2v3(null));
		Assert.Equal(new Color{r = 0, g = 0.5f, b = 1, a = 1}, Math.str2color("0,0.5,1,1"));
		Assert.Equal(Color.white, Math.str2color("0,0,0"));
		Assert.Equal(new[]{"a","b"}, Math.str2list("a,b"));
		Assert.True(Math.isTrue("YES"));
		Assert.False(Math.isTrue("no"));
		Assert.Equal(Mathf.PI, Math.strDeg2Rad("180"), 5);
		// The angle is in degrees and turns counterclockwise: (1,0) turned by 90 gives (0,1),
		// rounded because sine and cosine are not exact.
		Vector2 v = Math.exchangeV2(new Vector2(1,0),90);
		Assert.Equal((0f,1f), ((float)System.Math.Round(v.x,5),(float)System.Math.Round(v.y,5)));
		Assert.Equal(-2f, Math.V2FlipX(new Vector2(2,3)).x);
	}

	[Fact]
	public void toolboxSavesAndReadsKeywords(){
		string file = Path.GetTempFileName();
		string info = "name=Ann\nlevel=7\n";
		// save returns the length written, 17 for these ASCII characters; a key that is not in the
		// file reads as null.
		Assert.Equal(info.Length, ToolBox.save(file,info));
		Assert.Equal(("Ann","7"), (ToolBox.read(file,"name"),ToolBox.read(file,"level")));
		Assert.Null(ToolBox.read(file,"score"));
		File.Delete(file);
	}
}
