/*
 * Shared helpers and state for a game's store screen and data handling: static utilities format
 * numbers, percent-encode text for URLs, parse CSV and comma-separated values, read and write
 * files and derive a device code, while small classes turn player and match data into XML strings
 * and back. IAP holds process-wide static state (money, purchase flags, redeemed gift IDs,
 * connection settings and the open store) that StoreKit reads and writes. StoreKit is started
 * through storeRun or storeResume, which attach it to the camera and register it in IAP.store.
 * Update then raycasts clicks, jumpTouch animates a button and dispatches on its name, and
 * showButtons rebuilds a page of up to four product buttons. Store events go out as SendMessage
 * calls to the objects held in IAP.manager, IAP.menu and IAP.system, which must be set before the
 * store opens.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

using UnityEngine;
using Object = UnityEngine.Object;

public static class ToolBinding{

	public static void openWeb(string url){
		Application.OpenURL(url);
	}
	
	/// <summary>
	/// Only url is used; the title, message and button texts are ignored and the link opens
	/// directly.
	/// </summary>
	public static void openURL(string T,string M,string url,string B1,string B2){
		Application.OpenURL(url);
	}
	
	public static void alert(string B,string M,string B0){
		alert (B,B,M,B0,string.Empty,string.Empty);
	}

	public static void alert(string B,string T,string M,string B0){
		alert (B,T,M,B0,string.Empty,string.Empty);
	}

	public static void alert(string B,string T,string M,string B0,string B1){
		alert (B,T,M,B0,B1,string.Empty);
	}

	/// <summary>
	/// Every alert overload ends here. No dialog is shown: if B is given, the object named B is
	/// found and sent buttonIndex with "0", as if the first button had been pressed at once, which
	/// StoreKit.buttonIndex receives. GameObject.Find returns null when no active object has that
	/// name, and the call then throws.
	/// </summary>
	public static void alert(string B,string T,string M,string B0,string B1,string B2){
		if(B!=null){
			GameObject.Find(B).SendMessage("buttonIndex","0");
		}
	}
	
	public static void mailCompose(string M ,string T,string I){
		string str = "mailto:NormeVan@Gmail.com?subject="+URL(T)+"&body="+URL(I);
		Application.OpenURL(str);
	}
	
	public static void mailSenderSet(string S){
	}
	
	/// <summary>
	/// Always reports that no newer version exists.
	/// </summary>
	public static bool checkNewVersion(string oldVersion){
		return false;
	}
	
	/// <summary>
	/// Device code: the Unity device identifier scrambled by FileUtilities.newNo. Because newNo
	/// adds a fresh random key, each call returns a different code.
	/// </summary>
	public static string ID(){
		return FileUtilities.newNo(SystemInfo.deviceUniqueIdentifier);
	}

	public static string changeNumber(int V){
		// F0 drops decimals before separators are inserted.
		return changeNumber(V.ToString("F0"));
	}

	public static string changeNumber(string V){
		// Inserts a comma before each group of three digits from the right; i is the comma count,
		// one less than the number of three-character groups. Each pass moves tail past the
		// previous group and its comma (3, 7, 11...). Example "1234567": i=2; a=0 gives
		// "1234,567"; a=1 with tail 7 gives "1,234,567".
		for(int i=Mathf.CeilToInt(V.Length/3f)-1,a=0;a<i;a++){
			int tail=3+a*4;
			int len = V.Length - tail;
			V = V.Substring(0,len) + "," + V.Substring(len, tail);
		}
		return V;
	}

	//change url
	public static string URL(string url){
		// Percent-encodes by plain string replacement. Order matters: "itms-apps" is rewritten
		// before "-" is encoded, and "<br>" and newlines become %0a before "<" and ">" are
		// encoded. Because "%" is not in the list, codes added by earlier replacements are left
		// alone by later ones. Example "Hi there!" becomes "Hi%20there%21".
		return url.Replace("itms-apps","http").Replace("<br>","%0a").Replace("\n","%0a")
		.Replace(" ","%20").Replace("!","%21").Replace("\"","%22").Replace("#","%23")
		.Replace("$","%24").Replace("&","%26").Replace("'","%27").Replace("(","%28")
		.Replace(")","%29").Replace("*","%2a").Replace("+","%2b").Replace(",","%2c")
		.Replace("-","%2d").Replace(".","%2e").Replace("/","%2f").Replace(":","%3a")
		.Replace(";","%3b").Replace("<","%3c").Replace("=","%3d").Replace(">","%3e")
		.Replace("?","%3f").Replace("@","%40").Replace("[","%5b").Replace("]","%5d")
		.Replace("^","%5e").Replace("_","%5f").Replace("`","%60").Replace("{","%7b")
		.Replace("|","%7c").Replace("}","%7d").Replace("~","%7e").Replace("\u0080","%80")
		.Replace("\u0082","%82").Replace("\u0083","%83").Replace("\u0084","%84").Replace("\u0085","%85")
		.Replace("\u0086","%86").Replace("\u0087","%87").Replace("\u0088","%88").Replace("\u0089","%89")
		.Replace("\u008a","%8a").Replace("\u008b","%8b").Replace("\u008c","%8c").Replace("\u008e","%8e");
	}

}

/// <summary>
/// P/Invoke declarations: calls go to the native libToolbox library at run time and throw
/// DllNotFoundException if it cannot be loaded.
/// </summary>
public class ToolBox{
	
	[DllImport ("libToolbox")]
	public static extern int save(string path,string info);
	
	[DllImport ("libToolbox")]
	public static extern string read(string path,string keyword);
	
}

/// <summary>
/// Player record exchanged as XML; skill nests a playerSkill carrying its own default values.
/// </summary>
[Serializable]
public class playerInfo{
	
	public string name;
	public bool locked = false;
	public int id;
	public int score;
	public int rank;
	public int win;
	public int lose;
	public playerSkill skill = new playerSkill();

	/// <summary>
	/// Created once when the class is first used and shared by every Serialize and Deserialize
	/// call.
	/// </summary>
	static XmlSerializer serializer = new XmlSerializer(typeof(playerInfo));

	public string Serialize(){
		var builder = new StringBuilder();
		serializer.Serialize(XmlWriter.Create(builder),this);
		return builder.ToString();
	}

	/// <summary>
	/// Parses XML as written by Serialize; malformed input makes XmlSerializer throw
	/// InvalidOperationException.
	/// </summary>
	public static playerInfo Deserialize(string serializedData){
		return serializer.Deserialize(new StringReader(serializedData)) as playerInfo;
	}
}

[Serializable]
public class playerSkill{
	public float speed = 10f;
	public float power = 100f;
	public float stamina = 100f;
}

/// <summary>
/// Shot data using the same XML round trip as playerInfo; Vector3 fields are written as their
/// public x, y and z components.
/// </summary>
[Serializable]
public class shootBallInfo{
	
	public Vector3 pos;
	public Vector3 pow;
	public float sta;
	public float time;
	
	static XmlSerializer serializer = new XmlSerializer(typeof(shootBallInfo));
	
	public string Serialize(){
		var builder = new StringBuilder();
		serializer.Serialize(XmlWriter.Create(builder),this);
		return builder.ToString();
	}
	
	public static shootBallInfo Deserialize(string serializedData){
		return serializer.Deserialize(new StringReader(serializedData)) as shootBallInfo;
	}
}

[Serializable]
public class dropGroundInfo{
	
	public int whoGetScore;
	public Vector3 pos;
	public Vector3 pow;
	public Vector3 point;
	public float time;
	
	static XmlSerializer serializer = new XmlSerializer(typeof(dropGroundInfo));
	
	public string Serialize(){
		var builder = new StringBuilder();
		serializer.Serialize(XmlWriter.Create(builder),this);
		return builder.ToString();
	}
	
	public static dropGroundInfo Deserialize(string serializedData){
		return serializer.Deserialize(new StringReader(serializedData)) as dropGroundInfo;
	}
}
/// <summary>
/// Debug logging with an optional rolling text buffer kept in information.
/// </summary>
public class Do{
    public static string information = string.Empty;
	/// <summary>
	/// Buffer size in lines, read once from the screen height when the class initializes: a
	/// 600-pixel screen keeps 40.
	/// </summary>
	public static int len = Screen.height/15;
	
	public static void echo(string info){
		echo(info,false);
	}
	
	/// <summary>
	/// With show false nothing is logged or kept. Otherwise the message is logged (wrapped in a
	/// banner outside the macOS editor) and appended; once the buffer splits into more than len
	/// pieces, only the last len are kept and empty ones dropped, so the trailing empty piece after
	/// the final newline settles the buffer at len-1 lines.
	/// </summary>
	public static void echo(string info,bool show){
		if(show){
			Debug.Log(Application.platform==RuntimePlatform.OSXEditor ? info : "\n<<< Log >>>\n"+info+"\n");
	        information += info + "\n";
			string[] pice = information.Split("\n"[0]);
			if(pice.Length > len){
				information = string.Empty;
				for(int i=pice.Length-len;i<pice.Length;i++){
					if(pice[i]!=string.Empty){
						information += pice[i]+"\n";
					}
				}
			}
		}
	}
}

public class FileCSV{

    /// <summary>
    /// Parses CSV text into a grid: the first line only fixes the column count, and each later line
    /// fills row a-1. Lines with more fields than the header are skipped entirely, and empty fields
    /// stay null. Returns null with no data rows or a header with no fields. Example "x,y\n1,2\n":
    /// rows=1 and the result is {"1","2"}; the final empty line splits to no fields and writes
    /// nothing.
    /// </summary>
    public static string[,] read(string info) {
        string[] lines = info.Split('\n');
        int rows = lines.Length-(lines[lines.Length-1].Length>0?1:2);//the last line may end without a newline
        if(rows>0){
			
			string[] first=Math.SplitLine(lines[0]);
			if(first.Length==0){
				return null;
			}
			
			string[,] array = new string[rows,first.Length];
			for (int a = 1; a < lines.Length; a++) {
				
				string[] pice=Math.SplitLine(lines[a]);
				
				if(pice.Length<=first.Length){
					for (int b = 0; b < pice.Length; b++) {
						if(pice[b].Length>0){
							array[a-1,b]=pice[b];
						}
					}
				}
				
			}
			return array;
		}
		return null;
    }

	/// <summary>
	/// r 0 gives the row count, r 1 the column count.
	/// </summary>
	public static int length(string[,] array,int r){
		return array.GetLength(r);
	}
}

/// <summary>
/// Synchronous file helpers using UTF-8, plus the device-code scrambler.
/// </summary>
public class FileUtilities{
	
	public static UTF8Encoding encoding = new UTF8Encoding();
	public static MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
	
	/// <summary>
	/// Returns null rather than an empty string for an empty file; a missing file throws from
	/// FileStream.
	/// </summary>
	public static string ReadString(string path){
		byte[] bytes = FileUtilities.ReadFile(path);
		return bytes.Length==0?null:encoding.GetString(bytes);
	}
	
	/// <summary>
	/// Reads the whole file with one Read call sized to the file length.
	/// </summary>
	public static byte[] ReadFile(string path){
		FileStream fs = new FileStream(path,FileMode.Open,FileAccess.Read);
		byte[] bytes = new byte[(int)fs.Length];
		fs.Read(bytes, 0, (int)fs.Length);
		fs.Close();
		return bytes;
	}
	
	public static bool WriteFile(string path, string info){
		return WriteFile(path,encoding.GetBytes(info),true);
	}
	
	public static bool WriteFile(string path, string info, bool coding){
		return WriteFile(path,encoding.GetBytes(info),coding);
	}
	
	public static bool WriteFile(string path, byte[] bytes){
		return WriteFile(path, bytes, false);
	}
	
	/// <summary>
	/// Creates or truncates the file and writes all bytes; it returns true whenever it completes,
	/// and failures surface as exceptions.
	/// </summary>
	public static bool WriteFile(string path, byte[] bytes, bool coding){
		FileStream fs = new FileStream(path,FileMode.Create);
		fs.Write(bytes,0,bytes.Length);
		fs.Close();
		return true;
	}

	public static void DeleteFile(string path){
		if(File.Exists(path)){
			File.Delete(path);
		}
	}
	
	public static bool FileExists(string path){
		if(File.Exists(path)){
			return true;
		}else{
			return false;
		}
	}
	
	public static bool FolderExists(string path){
		if(Directory.Exists(path)){
			return true;
		}else{
			return false;
		}
	}
	
	/// <summary>
	/// Creates every directory along a slash-separated path, rebuilding it from the root: each
	/// non-empty segment is appended after a "/", so "a/b" creates "/a" then "/a/b". A path without
	/// "/" creates nothing; existing folders are skipped.
	/// </summary>
	public static void makePath(string path){
		string[] pice = path.Split('/');
		string getPath = string.Empty;
		if(pice.Length>1){
			foreach(string one in pice){
				if(one.Length>0){
					getPath +="/"+one;
					if(!Directory.Exists(getPath)){
						Directory.CreateDirectory(getPath);
					}
				}
			}
		}
	}
	
	//only ascii char
	public static string ASCII(string name){
		// Keeps only characters whose UTF-8 encoding is one byte, that is code points below 128,
		// so "Jé1" becomes "J1". Returns null instead of an empty string when nothing remains.
		string info = string.Empty;
		for(int i=0;i<name.Length;i++){
			string pice = name.Substring(i,1);
			byte[] bytes = encoding.GetBytes(pice);
			if(bytes.Length==1){
				info+=pice;
			}
		}
		return info.Length>0?info:null;
	}
	
	/// <summary>
	/// Upper-cases the ID, then adds to each digit and each A-Z letter the next byte of a random
	/// six-digit key, cycling through it, and wraps the sum back into its own range by subtracting
	/// 10 for digits or 26 for letters; other characters pass through. The key sits between
	/// "Android" and the result. Example: '5' (53) plus key '3' (51) is 104; five subtractions of
	/// 10 give 54, '6'.
	/// </summary>
	public static string newNo(string ID){
		ID = ID.ToUpper();
		byte[] SID = encoding.GetBytes(ID);
		// Random.Range on ints excludes the upper bound, so the key always has six digits and
		// OCount can cycle from 0 to 5.
		byte[] OID = encoding.GetBytes(UnityEngine.Random.Range(111111,999999).ToString());
		int OCount = 0;
		for(int i=0;i<SID.Length;i++){
			byte Max = 0;
			byte Min = 0;
			if(SID[i]>47 && SID[i]<58){
				Max = 57;
				Min = 10;
			}else if(SID[i]>64 && SID[i]<91){
				Max = 90;
				Min = 26;
			}
			if(Max!=Min){
				SID[i] += OID[OCount];
				while(SID[i]>Max){
					SID[i] -= Min;
				}
				OCount++;
				if(OCount>5){
					OCount=0;
				}
			}
		}
		return "Android"+encoding.GetString(OID)+encoding.GetString(SID);
	}

}
/// <summary>
/// Process-wide static state shared by the store, menus and networking; nothing here is per
/// instance.
/// </summary>
public class IAP{

	public const float version = 2.026f;
	public const bool coding = true;
	public const bool testing = false;
	public const int moneyMax = 9999999;

	public static GameObject manager;
	public static GameObject menu;
	public static GameObject system;
	
	public static string review;
	
	public static string ipHead;
	public static string externalIP;
	public static bool payment=false;

	public static StoreKit store;//商店脚本
	public static StoreKit storeBackup;//商店脚本备份使用
	
	public static string languagePath = "Language/EN/";
	
	public static string urlWeb = "http://NormeVan.com";
	public static string urlAPP = "http://itunes.apple.com/app/idYOUR_APP_ID";
	public static string urlAPK = "http://play.google.com/store/apps/details?id=YOUR_PACKAGE_ID";

	/*
	 * 联机模式下的各种数值
	 */
	public static int ipMy = -1;
	public static int ipJoin = -1;
	public static bool useMyHost = false;//是否使用自己当房主
	public static int masterPort = 23466;
	public static int serverPort = 25001;
	public static string urlServer = "normevan.com";
	public static string platform = "Android";//平台
	public static string sysId = SystemInfo.deviceUniqueIdentifier;//id
	public static string device = SystemInfo.operatingSystem;//设备
	public static string name;
	public static long score = 0;
	public static long rank = 0;
	public static long win = 0;
	public static long lose = 0;
	public static long bluetooth = 0;

	/*
	 * 有关支付的数值
	 */
	public static bool cracked = false;
	public static bool baseKit = false;//是否购买了基本用具
	public static bool unlock = false;//是否购买了解锁包
	public static int money = 0;//金钱数
	/// <summary>
	/// IDs of redeemed gifts; checkGift consults and extends it so each gift counts once.
	/// </summary>
	public static List<string> purchaseIDs = new List<string>();

	/// <summary>
	/// Clears payment state; unlock and the network values keep their current values.
	/// </summary>
	public static void reset(){
		cracked = false;
		baseKit = false;//是否购买了基本用具
		money = 0;//金钱数
		purchaseIDs = new List<string>();
	}

	/*
	 * 增减金钱
	 */
	public static int moneyChange(int add){
		// Applies a delta and clamps the balance into 0..moneyMax: money 9999990 with add 20
		// becomes 9999999, and money 30 with add -50 becomes 0. Returns the new balance.
		int nowM = money + add;
		if(nowM >= 0 && nowM <= moneyMax){
			money = nowM;
		}else if(add < 0){
			money = 0;
		}else{
			money = moneyMax;
		}
		return money;
	}

}
public class Math{
	/*
	 * 单字符串转单坐标（字符串数据至少为3个）
	 */
	public static Vector3 str2v3(string info){
		// Reads up to three comma-separated floats into x, y and z; missing parts stay 0, and
		// float.TryParse stores 0 for any part it cannot parse. "1,2" gives (1,2,0); null gives
		// Vector3.zero.
		if(info!=null){
			string[] pice = info.Split(',');
			Vector3 getV3 = Vector3.zero;
			int length = pice.Length;
			if(length>0){
				float.TryParse(pice[0],out getV3.x);
			}
			if(length>1){
				float.TryParse(pice[1],out getV3.y);
			}
			if(length>2){
				float.TryParse(pice[2],out getV3.z);
			}
			return getV3;
		}
		return Vector3.zero;
	}
	/*
	 * 单字符串转颜色
	 */
	public static Color str2color(string info){
		// Needs exactly four parts (r,g,b,a), otherwise white is returned; an unparsable part
		// becomes 0.
		string[] pice = info.Split(',');
		Color color = Color.white;
		if(pice.Length==4){
			float.TryParse(pice[0],out color.r);
			float.TryParse(pice[1],out color.g);
			float.TryParse(pice[2],out color.b);
			float.TryParse(pice[3],out color.a);
		}
		return color;
	}
	/*
	 * 单字符串转多字符串
	 */
	public static string[] str2list(string info){
		string[] pice = info.Split(',');
		return pice;
	}
	/*
	 * 是否为真
	 */
	public static bool isTrue(string info){
		// Case-insensitive: "1", "true" and "yes" are true, anything else false.
		info = info.ToLower();
		return info=="1" || info=="true" || info=="yes";
	}
	
	/// <summary>
	/// Text that fails to parse gives 0 radians.
	/// </summary>
	public static float strDeg2Rad(string info){
		float deg;
		float.TryParse(info,out deg);
		deg *= Mathf.Deg2Rad;
		return deg;
	}

	/// <summary>
	/// Rotates input counterclockwise by a degrees while keeping its length, via polar form: the
	/// angle is added to Atan2 of the vector and converted back. (1,0) with a=90 gives about (0,1);
	/// a=0 returns input unchanged.
	/// </summary>
	public static Vector2 exchangeV2(Vector2 input,float a){
		if(a!=0){
			float m = input.magnitude;
			a = a*Mathf.Deg2Rad+Mathf.Atan2(input.y,input.x);
			input = new Vector2(Mathf.Cos(a)*m,Mathf.Sin(a)*m);
		}
		return input;
	}

	/*
	 * for my net client,server to caculate
	 * is important if you change it !!!
	 */
	public static Vector2 V2FlipX(Vector2 input){
		return new Vector2(-input.x,input.y);
	}

    /// <summary>
    /// Splits one CSV line with a regex. Each match is one field plus an optional comma; a field is
    /// empty (just a lookahead at a comma or line break), a quoted run with its outer quotes
    /// removed, or an unquoted run. ExplicitCapture makes the named group x group 1. a,"b,c",,d
    /// gives a, b,c, empty, d; a trailing comma adds no final empty field.
    /// </summary>
    public static string[] SplitLine(string line) {
        return (from Match m in Regex.Matches(line, "(((?<x>(?=[,\\r\\n]+))|\"(?<x>([^\"]|\"\")+)\"|(?<x>[^,\\r\\n]+)),?)", RegexOptions.ExplicitCapture)
        select m.Groups[1].Value).ToArray();
    }
}

/// <summary>
/// One store item set in the inspector; id names its button and is compared with baseKitP.id to
/// single out the base kit.
/// </summary>
[Serializable]
public class product{
	public string name;//产品名称
	public string price;//产品价格
	public Material mat;//按钮用材质1
	public Material mat2;//按钮用材质2
	public string id;//苹果商店id
}

/// <summary>
/// Store window that runs its own input and animation through coroutines, guarded by flags:
/// canTouch and onPurchase block clicks, jumpTouchOn allows one button press at a time, and
/// clearing showPaidOn lets a new page cut short a running button pop-in.
/// </summary>
public class StoreKit : MonoBehaviour{
	
	/// <summary>
	/// Fixed order from Awake: three coin packs, base kit, unlock; page offsets 0 and 4 index into
	/// it.
	/// </summary>
	private product[] list;

	public product coin1P;
	public product coin2P;
	public product coin3P;
	public product unlockP;
	public product baseKitP;

	public Material backMat;
	
	public GameObject rootAll;
	public GameObject close;
	public TextMesh haveNew;
	public GameObject restoreG;
	public GameObject haveNewG;
	public GameObject giftG;
	public GameObject buttonBase;
	public GameObject box;
	
	public GameObject payment;
	public Texture2D[] payment2D;

	public Renderer loading;
	public TextMesh money;
	
	private Camera cam;
	private bool canTouch = true;
	private bool onPurchase;
	
	private bool jumpTouchOn;
	private bool _productsOn;
	private Transform buttonRoot;
	private int itemStart;
	private bool showPaidOn;
	private bool soldOut;
	private List<product> makeList;
	private float getMoneyTime;
	private string whatOperate;
	private string transName;

	void Awake(){
		List<product> getList = new List<product>();
		getList.Add(coin1P);
		getList.Add(coin2P);
		getList.Add(coin3P);
		getList.Add(baseKitP);
		getList.Add(unlockP);
		list = getList.ToArray();
		
		// The object takes its type name, StoreKit, which the warnings pass to the menu and under
		// which GameObject.Find in ToolBinding.alert can locate it.
		name = GetType().ToString();
		
	}

	void OnApplicationFocus(){
		// Rebuilds the page whenever focus returns while a store is open, so the list reflects the
		// IAP flags and money as they stand then.
		if(IAP.store!=null){
			StartCoroutine(showButtons(itemStart));
		}
	}
	
	public void Update(){
		// Clicks count only after storeRun has set cam, while touch is enabled and no purchase is
		// pending; the ray reaches 100 units and hits only colliders on layer 14.
		if(cam && canTouch && !onPurchase){
			if(Input.GetKeyUp(KeyCode.Mouse0)){
				RaycastHit hit;
				if(Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition),out hit,100,1<<14)){
					StartCoroutine(jumpTouch(hit.transform));
				}
			}
		}
	}
	
	/// <summary>
	/// Scale follows sin(time) with time rising 18 per second up to pi, so the button grows to 1.5
	/// and returns to 1 in about 0.17 s. Product buttons are named by product id, so they fall to
	/// default and open the payment page.
	/// </summary>
	private IEnumerator jumpTouch(Transform trans){
		if(!jumpTouchOn){
			jumpTouchOn = true;
			
			float time=0;
			Vector3 gotoV3 = Vector3.one*1.5f;
			while(trans && time < Mathf.PI && enabled){
				time += 18*Time.deltaTime;
				trans.localScale = Vector3.Lerp(Vector3.one,gotoV3,Mathf.Sin(time));
				yield return new WaitForEndOfFrame();
			}
			if(trans){
				switch(trans.name){
					case "closeStore":
						storeQuit();
						break;
					case "payment":
						storePayment();
						break;
					case "restore":
						restoreWarning();
						break;
					case "gift":
						giftWarning();
						break;
					case "next":
						showPaidOn = false;
						// Toggles between the pages starting at 0 and 4, mirrors the arrow on the
						// second page, and clears showPaidOn so showButtons may start and any
						// running pop-in stops.
						itemStart = itemStart==0 ? 4 : 0 ;
						trans.localScale = new Vector3(itemStart==0 ? 1 : -1,1,1);
						StartCoroutine(showButtons(itemStart));
						break;
					default:
						storePayment();
						break;
				}
			}
			jumpTouchOn = false;
			
		}
	}
	
	/// <summary>
	/// Registers the store in IAP.store and IAP.storeBackup, attaches it 0.3 units in front of the
	/// camera found at "!System/Camera", shows the balance and hides the button template before
	/// ShowWindow scales the window in. IAP.manager and IAP.system must exist, as both get messages
	/// here.
	/// </summary>
	public void storeRun(){
		switch(Application.systemLanguage){
			case SystemLanguage.Chinese:
				payment.renderer.material.mainTexture = payment2D[1];
				break;
			default:
				payment.renderer.material.mainTexture = payment2D[0];
				break;
		}
		Destroy(payment);
		
		Destroy(restoreG);
		
		IAP.manager.SendMessage("sound",7);
		
		IAP.store = this;
		IAP.storeBackup = this;
		
		cam = GameObject.Find("!System/Camera").GetComponent<Camera>();
		money.text = moneyString(IAP.money);
		
		IAP.system.SendMessage("AdMobShow",false);
		transform.parent = cam.transform;
		transform.localEulerAngles = Vector3.zero;
		transform.localPosition = new Vector3(0,-0.012f,0.3f);
		
		buttonBase.SetActiveRecursively(false);

		showLoading(null);

		StartCoroutine(ShowWindow());
	}

	//该函数用于激活程序时使用
	public void storeResume(){
		// With a purchase pending the hidden window is registered again and shown with its loading
		// panel; otherwise the store opens afresh through storeRun.
		IAP.system.SendMessage("AdMobShow",false);
		if(onPurchase){
			IAP.store = this;
			money.gameObject.active = close.active = rootAll.active = true;
			loading.gameObject.SetActiveRecursively(true);
		}else{
			storeRun();
		}
	}
	
	/// <summary>
	/// With a purchase pending the object is only hidden: operateFinished still runs on it and
	/// destroys it then, since IAP.store is null.
	/// </summary>
	private void storeQuit(){
		IAP.system.SendMessage("AdMobShow",false);
		IAP.manager.SendMessage("sound",6);
		
		IAP.store = null;
		if(!onPurchase){
			canTouch = true;
			Destroy(gameObject);
		}else{
			rootAll.SetActiveRecursively(false);
		}
	}
	
	private void storePayment(){
		// Opens the web payment page with this device's code as the No parameter; the payment
		// method in the query depends on whether the system language is Chinese.
		string sID = ToolBinding.ID();
		switch(Application.systemLanguage){
			case SystemLanguage.Chinese:
				Application.OpenURL("http://www.normevan.com/payment?Pay=alipay&Product=3D%20Badminton%20II&No="+sID);
				break;
			default:
				Application.OpenURL("http://www.normevan.com/payment?Pay=paypal&Product=3D%20Badminton%20II&No="+sID);
				break;
		}
	}

	/// <summary>
	/// Scales the window from 0 to full size in about 1/6 s, then shows the connecting panel,
	/// allows products and builds the first page.
	/// </summary>
	public IEnumerator ShowWindow(){
		
		box.SetActiveRecursively(false);
		
		float time = 0;
		while(time < 1){
			time += 6*Time.deltaTime;
			transform.localScale = Vector3.Lerp(Vector3.zero,Vector3.one,time);
			yield return new WaitForEndOfFrame();
		}

		showLoading("connect");
		_productsOn = true;
		StartCoroutine(showButtons(itemStart));
	}
	
	/*
	 * 显示所有商品
	 */
	private IEnumerator showButtons(int startID){
		// Waits a frame, then rebuilds unless a rebuild is already running. A page starting at 4
		// is allowed only when the previous page was full; otherwise it restarts at 0.
		yield return new WaitForEndOfFrame();
		if(!showPaidOn){
			showPaidOn = true;
			
			if(buttonRoot){
				Destroy(buttonRoot.gameObject);
			}
			buttonRoot = new GameObject("button root").transform;
			buttonRoot.parent = rootAll.transform;
			buttonRoot.localPosition = buttonRoot.localEulerAngles = Vector3.zero;
		
			if(makeList==null || makeList.Count < 4){
				startID = 0;
			}
			/*
			 * 生成商品列表
			 */
			
			makeList = new List<product>();
			// Takes up to four products from startID on. The base kit is listed only until bought;
			// the others only while nothing is unlocked and money is below moneyMax. Before
			// ShowWindow sets _productsOn nothing is listed and the sold-out message appears.
			for(int i=startID;i<list.Length && makeList.Count<4;i++){
				if(list[i].id == baseKitP.id){
					if(_productsOn){
						if(!IAP.baseKit){
							makeList.Add(list[i]);
						}
					}
				}else{
					if(_productsOn){
						if(!IAP.unlock){
							if(IAP.money < IAP.moneyMax){
								makeList.Add(list[i]);
							}
						}
					}
				}
			}
			
			if(makeList.Count == 5 && !IAP.baseKit){
				makeList.Add(baseKitP);
			}
			
			
			soldOut = makeList.Count == 0;
		
			if(!soldOut){
				
				List<Transform> buttonT = new List<Transform>();
				
				int times = 0;
				foreach(product P in makeList){
	
					// 2x2 grid 0.042 units from centre: index 0 top-left, 1 top-right, 2
					// bottom-left, 3 bottom-right.
					float posY = times/2==0?0.042f:-0.042f;
					float posX = times-times/2*2==1?0.042f:-0.042f;

					// On Android the base kit uses its second material when one is set.
					Material mat = P.mat2!=null && P.id == baseKitP.id && Application.platform == RuntimePlatform.Android ? P.mat2 : P.mat;
					
					Transform newButton = (Instantiate(buttonBase) as GameObject).transform;
					// jumpTouch dispatches on this name.
					newButton.name = P.id;
					newButton.parent = buttonRoot;
					newButton.localEulerAngles = newButton.localScale = Vector3.zero;
					newButton.localPosition = new Vector3(posX,posY,0);

					newButton.renderer.materials = new Material[]{backMat,mat};
					
					newButton.GetChild(0).gameObject.GetComponent<TextMesh>().text = P.name;
					newButton.GetChild(1).gameObject.GetComponent<TextMesh>().text = P.price;

					buttonT.Add(newButton);
			
					times++;
					
				}
				
				showLoading(null);//after the buttons are made: they are copies of the inactive buttonBase
				
				// Pops each button in turn over about 1/6 s; the loop ends early if the component
				// is disabled, the button is gone, or showPaidOn was cleared by a new page
				// request.
				foreach(Transform T in buttonT){
					float time = 0;
					while(enabled && showPaidOn && T && time < 1){
						time += 6*Time.deltaTime;
						T.localScale = Vector3.Lerp(Vector3.zero,Vector3.one,time);
						yield return new WaitForEndOfFrame();
					}
					
				}
				
			}else{
				showLoading("sellOut",false);
			}
			showPaidOn = false;
		}
		
	}
	
	

	private void showLoading(string info){
		showLoading(info,true);
	}
	
	/// <summary>
	/// info names a texture under the language folder's store/ path; it replaces the panel texture
	/// only when found. With show true, non-null info shows the panel and hides buttons and box,
	/// and null does the reverse. With show false the panel root stays on with its children off and
	/// the box is hidden.
	/// </summary>
	public void showLoading(string info,bool show){
		loadTexture(info);
		if(show){
			bool isOn = info!=null;
			loading.gameObject.SetActiveRecursively(isOn);
			if(buttonRoot!=null){
				buttonRoot.gameObject.SetActiveRecursively(!isOn);
			}
			box.SetActiveRecursively(!isOn);
		}else{
			loading.gameObject.SetActiveRecursively(false);
			loading.gameObject.active = true;
			box.SetActiveRecursively(false);
		}
		
	}
	
	private void loadTexture(string info){
		
		Texture tex = Resources.Load(IAP.languagePath+"store/"+info) as Texture;
		if(tex != null){
			loading.material.SetTexture("_MainTex",tex);
		}
		
	}

	public void operateFinished(){
		// If the store was closed during the purchase the object is destroyed; otherwise the page
		// is rebuilt.
		onPurchase = false;
		if(!IAP.store){
			Destroy(gameObject);
		}else{
			StartCoroutine(showButtons(itemStart));
		}
		Do.echo("Operate Finished");
	}

	private IEnumerator getMoney(int add){
		// Animates the balance text from money to money+add, capped at moneyMax, over about 0.2 s,
		// and reports the uncapped add to IAP.system. A call in a later frame changes
		// getMoneyTime, ending the earlier loop so only the newest count runs.
		float time = 0;
		float start = IAP.money;
		float end = IAP.money + add;
		if(end > IAP.moneyMax){
			end = IAP.moneyMax;
		}
		
		/*
		 * 存入待存储器
		 */
		IAP.system.SendMessage("paid_money",add);
		
		getMoneyTime = Time.time;//添加购买前的时间信息
		float keepTime = getMoneyTime;
		while(keepTime == getMoneyTime && time < 1 && enabled){
			time += 5*Time.deltaTime;
			money.text = moneyString(Mathf.Lerp(start,end,time));
			yield return new WaitForEndOfFrame();
		}
	}
	/*
	 * 去除迷惑广告
	 */
	private void removeAd(){
		IAP.system.SendMessage("paid_removeAds");
	}
	/*
	 * 解锁
	 */
	private void unlockAll(){
		IAP.system.SendMessage("paid_unlockAll");
	}

	private string moneyString(float m){
		string info = m.ToString("F0");
		return ToolBinding.changeNumber(info);
	}
	
	private IEnumerator buttonIndex(string post){
		// Reply from the menu dialog, also sent at once by ToolBinding.alert: after 0.5 s, "0"
		// starts checkGift when the pending operation is gift. Touch is re-enabled in every case.
		yield return new WaitForSeconds(0.5f);
		switch(post){
			case "0":
				switch(whatOperate){
					case "gift":
						StartCoroutine(checkGift());
						break;
				}
				break;
		}
		canTouch = true;
	}

	public IEnumerator checkGift(){
		// Each response line is type|id|value; lines with fewer than three fields are ignored, and
		// ids already in IAP.purchaseIDs are skipped. For "money|A1|500", A1 is recorded and
		// getMoney(500) runs. Types other than removeAds, unlockAll and money are ignored.
		canTouch = false;
		showLoading("gift");
		yield return new WaitForSeconds(1);
		if(IAP.urlServer != null){

			string url = "http://"+IAP.urlServer+"/badminton/gift.php";
			WWWForm form = new WWWForm();
			form.AddField("SysID",IAP.sysId);
			form.AddField("Password","YOUR_SERVER_PASSWORD");
			WWW www = new WWW(url,form);
			
			yield return www;
			
			if(www.error == null){
				int haveGift = 0;
				foreach(string line in www.text.Split('\n')){
					string[] pice = line.Split('|');
					if(pice.Length>2){
						bool haveThisID = false;
						foreach(string usedID in IAP.purchaseIDs){
							if(pice[1] == usedID){
								haveThisID = true;
								break;
							}
						}
						if(!haveThisID){
							switch(pice[0]){
								case "removeAds":
									haveGift += 1;
									IAP.purchaseIDs.Add(pice[1]);
									removeAd();
									break;
								case "unlockAll":
									haveGift += 1;
									IAP.purchaseIDs.Add(pice[1]);
									unlockAll();
									break;
								case "money":
									haveGift += 1;
									IAP.purchaseIDs.Add(pice[1]);
									StartCoroutine(getMoney(int.Parse(pice[2])));
									break;
							}
						}
					}
				}
				// Any redeemed gift sends SaveData to the manager; with none, the no-gift message
				// stays on screen.
				if(haveGift > 0){
					IAP.manager.SendMessage("SaveData");
					showLoading(null);
				}else{
					showLoading("giftNone",false);
				}
			}else{
				showLoading("giftFailed",false);
			}
			
			
			
		}else{
			// Without a server address no request is made and IAP.system is sent getSetting.
			showLoading("giftFailed",false);
			IAP.system.SendMessage("getSetting");
		}
	
		canTouch = true;
	}
	
	private void restoreWarning(){
		// Blocks touch, records the operation for buttonIndex, and sends restoreWarning to the
		// menu with this object's name as the reply target.
		canTouch = false;
		whatOperate = "restore";
		IAP.menu.SendMessage(whatOperate+"Warning",gameObject.name);
	}

	private void giftWarning(){
		canTouch = false;
		whatOperate = "gift";
		IAP.menu.SendMessage(whatOperate+"Warning",gameObject.name);
	}
}
