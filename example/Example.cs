// Plays the engine's part: builds in code what the scene and the store's prefab hold, runs frames,
// and turns each argument into a tap on the object of that name (a number sets IAP.money first).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Example{

	public const int frames = 300;//6 seconds: the store's animations and waits
	public static Transform[] shadows;
	/// <summary>
	/// Both shadows are given this one material and texture; the checks compare each shadow's
	/// camera texture and projector material with them to see that it ended with its own copies.
	/// </summary>
	public static Material shadowMat;
	public static RenderTexture shadowTex;
	/// <summary>
	/// Objects of the previous scene. Destroying them drops them from GameObject.all; otherwise
	/// Find, which takes the first match, could return an old store or button.
	/// </summary>
	static List<GameObject> built = new List<GameObject>();
	/// <summary>
	/// This is kept across calls to run, so a state that lasts from one run into the next is
	/// printed only once.
	/// </summary>
	static string shown;

	/// <summary>
	/// Numbers are set before the scene is built, so the store opens with that money. The other
	/// arguments are tapped in order: "500 gift next" sets 500, taps gift, runs, then taps next and
	/// runs again.
	/// </summary>
	public static void Main(string[] args){
		GiftServer server = new GiftServer();
		IAP.urlServer = server.host;
		foreach(string a in args.Where(isNumber)){
			IAP.money = int.Parse(a);
		}
		StoreKit store = scene();
		foreach(Transform s in shadows){
			Camera c = s.GetComponent<Camera>();
			Material m = s.GetComponent<Projector>().material;
			Console.WriteLine(s.name+": aims "+s.localEulerAngles+", own texture "+(c.targetTexture!=shadowTex)
				+", own material "+(m!=shadowMat && m.mainTexture==c.targetTexture)+", shadow removed "+(!s.GetComponent<shadow>()));
		}
		Console.WriteLine("> storeRun");
		store.storeRun();
		run(store);
		foreach(string a in args.Where(a=>!isNumber(a))){
			Console.WriteLine("> tap "+a);
			tap(a);
			run(store);
		}
		server.stop();
	}

	static bool isNumber(string a){
		return a.All(char.IsDigit);
	}

	//the "!System" object with its camera, the store from its prefab, a ball with two shadows; one frame run
	public static StoreKit scene(){
		foreach(GameObject g in built){
			Object.Destroy(g);
		}
		// IAPSystem wakes as soon as it is added to this active object, so IAP.manager, menu and
		// system are set before the store exists.
		GameObject system = add(null,"!System");
		system.AddComponent<IAPSystem>();
		add(system,"Camera").AddComponent<Camera>();

		GameObject root = add(null,"store");
		root.active = false;//its fields are set before Awake
		StoreKit kit = root.AddComponent<StoreKit>();
		kit.coin1P = item("coin1","1,000 Coins","$0.99");
		kit.coin2P = item("coin2","5,000 Coins","$3.99");
		kit.coin3P = item("coin3","12,000 Coins","$7.99");
		kit.baseKitP = item("baseKit","Base Kit","$1.99");
		kit.unlockP = item("unlock","Unlock All","$4.99");
		kit.backMat = new Material();
		kit.rootAll = add(root,"rootAll");
		kit.box = add(kit.rootAll,"box");
		kit.buttonBase = add(kit.rootAll,"buttonBase");
		kit.buttonBase.AddComponent<Renderer>();
		add(kit.buttonBase,"name").AddComponent<TextMesh>();
		add(kit.buttonBase,"price").AddComponent<TextMesh>();
		// The stub's Physics.Raycast hits a tapped object only when its layer's bit is in the
		// mask, so these four share layer 14, bit 1<<14 = 16384.
		foreach(GameObject g in new[]{kit.buttonBase,kit.close = add(kit.rootAll,"closeStore"),add(kit.rootAll,"next"),add(kit.rootAll,"gift")}){
			g.layer = 14;
		}
		kit.loading = add(root,"loading").AddComponent<Renderer>();
		kit.loading.material = new Material();
		kit.money = add(root,"money").AddComponent<TextMesh>();
		kit.payment = add(root,"payment");
		kit.payment.AddComponent<Renderer>().material = new Material();
		kit.payment2D = new[]{new Texture2D{name = "PayPal"},new Texture2D{name = "Alipay"}};
		kit.restoreG = add(root,"restore");
		// Turning active on calls no Awake by itself; StoreKit wakes in the RunFrames(1) below,
		// after every field above is filled.
		root.active = true;

		GameObject ball = add(null,"ball");
		ball.transform.localPosition = new Vector3(1,0,2);
		shadowMat = new Material();
		shadowTex = new RenderTexture();
		shadows = new Transform[2];
		for(int i=0;i<2;i++){
			GameObject s = add(ball,"shadow"+(i+1));
			s.transform.localPosition = new Vector3(0,3,-2.4f);
			s.AddComponent<Camera>();
			s.AddComponent<Projector>();
			shadow sh = s.AddComponent<shadow>();
			sh.mat = shadowMat;
			sh.tex = shadowTex;
			shadows[i] = s.transform;
		}
		built = new List<GameObject>{system,root,ball};
		Application.RunFrames(1);
		return kit;
	}

	static GameObject add(GameObject parent,string name){
		GameObject g = new GameObject(name);
		if(parent) g.transform.parent = parent.transform;
		return g;
	}

	static product item(string id,string name,string price){
		return new product{id = id,name = name,price = price,mat = new Material()};
	}

	/// <summary>
	/// The tap lasts one frame, because RunFrames clears Input.released afterwards. A name with no
	/// active object leaves nothing under the pointer, so the raycast misses.
	/// </summary>
	public static void tap(string name){
		GameObject g = GameObject.Find(name);
		Input.under = g ? g.transform : null;
		Input.released = KeyCode.Mouse0;
	}

	//runs the frames of the store's animations and waits, printing each loading state, then what the screen shows
	public static void run(StoreKit store){
		for(int i=0;i<frames;i++){
			Application.RunFrames(1);
			string now = state(store);
			if(now!=null && now!=shown) Console.WriteLine("loading: "+now);
			shown = now;
		}
		if(!store){
			Console.WriteLine("store: gone");
			return;
		}
		Console.WriteLine("money: "+store.money.text);
		foreach(string b in buttons(store)){
			Console.WriteLine("button: "+b);
		}
	}

	/// <summary>
	/// This is the name of the loading texture while it shows, and null otherwise, including for a
	/// destroyed store; the tests match its end, as "/sellOut".
	/// </summary>
	public static string state(StoreKit store){
		return store && store.loading.gameObject.active ? store.loading.material.mainTexture?.name : null;
	}

	/// <summary>
	/// Products whose object is not active are left out, so only the page on screen is listed.
	/// Child 0 and child 1 give the name and the price, as in "1,000 Coins $0.99".
	/// </summary>
	public static List<string> buttons(StoreKit store){
		return (from p in new[]{store.coin1P,store.coin2P,store.coin3P,store.baseKitP,store.unlockP}
			let b = GameObject.Find(p.id) where b
			select b.transform.GetChild(0).GetComponent<TextMesh>().text+" "+b.transform.GetChild(1).GetComponent<TextMesh>().text).ToList();
	}
}
