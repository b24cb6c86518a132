// Stand-in for the Unity engine: the members that the game scripts call, done plainly,
// and for the host that plays the engine's part: AddComponent, layer, Application.RunFrames,
// Input.released and Input.under (the released key and the object under the pointer), Screen.height.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine{

public class Object{
	internal bool destroyed;
	public virtual string name{get;set;}
	internal virtual bool alive{get{return !destroyed;}}
	public static implicit operator bool(Object o){ return o!=null && o.alive; }
	public static Object Instantiate(Object original){ return original.copy(); }
	/// <summary>
	/// Destroy takes effect at once here, so the object is false and out of Find on the next line;
	/// Unity destroys it only after the current frame's update.
	/// </summary>
	public static void Destroy(Object o){ if(o) o.destroy(); }
	internal virtual Object copy(){ return (Object)MemberwiseClone(); }
	internal virtual void destroy(){ destroyed = true; }
}

public class Component:Object{
	public GameObject gameObject{get;internal set;}
	public Transform transform{get{return gameObject.transform;}}
	public Camera camera{get{return GetComponent<Camera>();}}
	public Renderer renderer{get{return GetComponent<Renderer>();}}
	public override string name{get{return gameObject.name;}set{gameObject.name = value;}}
	internal override bool alive{get{return !destroyed && gameObject;}}
	public Component GetComponent(Type type){ return gameObject.GetComponent(type); }
	public T GetComponent<T>() where T:Component{ return gameObject.GetComponent<T>(); }
	internal override void destroy(){ base.destroy(); gameObject.comps.Remove(this); }

	// calls the method of that name, public or not; one that returns IEnumerator runs as a coroutine
	internal void invoke(string method,params object[] args){
		MethodInfo m = GetType().GetMethods(BindingFlags.Instance|BindingFlags.Public|BindingFlags.NonPublic)
			.FirstOrDefault(x=>x.Name==method && x.GetParameters().Length==args.Length);
		if(m!=null && m.Invoke(this,args) is IEnumerator routine){
			((MonoBehaviour)this).StartCoroutine(routine);
		}
	}
}

public class Behaviour:Component{
	public bool enabled = true;
}

public class MonoBehaviour:Behaviour{
	List<IEnumerator> routines = new List<IEnumerator>();
	bool awoken, started;

	public void StartCoroutine(IEnumerator routine){
		if(routine.MoveNext()){
			routines.Add(routine);
		}
	}
	internal override Object copy(){
		MonoBehaviour m = (MonoBehaviour)base.copy();
		m.routines = new List<IEnumerator>();
		m.awoken = m.started = false;
		return m;
	}
	internal void wake(){
		if(!awoken){
			awoken = true;
			invoke("Awake");
		}
	}
	internal void frame(){
		wake();
		if(enabled && !started){
			started = true;
			invoke("Start");
		}
		if(this && enabled){
			invoke("Update");
		}
	}
	internal void step(){
		foreach(IEnumerator r in routines.ToArray()){
			if(!this){
				return;
			}
			YieldInstruction y = r.Current as YieldInstruction;
			if((y==null || y.due) && !r.MoveNext()){
				routines.Remove(r);
			}
		}
	}
}

public sealed class GameObject:Object{
	internal static List<GameObject> all = new List<GameObject>();
	internal List<Component> comps = new List<Component>();
	public bool active = true;
	public int layer;

	public GameObject(string name){
		this.name = name;
		add(new Transform());
		all.Add(this);
	}
	public Transform transform{get{return (Transform)comps[0];}}
	public Renderer renderer{get{return GetComponent<Renderer>();}}

	void add(Component c){
		c.gameObject = this;
		comps.Add(c);
		if(active && c is MonoBehaviour b){
			b.wake();
		}
	}
	public T AddComponent<T>() where T:Component,new(){
		T c = new T();
		add(c);
		return c;
	}
	public Component GetComponent(Type type){ return comps.FirstOrDefault(type.IsInstanceOfType); }
	public T GetComponent<T>() where T:Component{ return comps.OfType<T>().FirstOrDefault(); }

	public void SetActiveRecursively(bool state){
		active = state;
		foreach(Transform c in transform.children){
			c.gameObject.SetActiveRecursively(state);
		}
	}
	/// <summary>
	/// A method that no component has is skipped silently in this stub, whereas Unity by default
	/// logs an error for a message with no receiver.
	/// </summary>
	public void SendMessage(string method){
		foreach(Component c in comps.ToArray()){
			c.invoke(method);
		}
	}
	public void SendMessage(string method,object value){
		foreach(Component c in comps.ToArray()){
			c.invoke(method,value);
		}
	}
	// a name or a "parent/child" path, among active objects
	public static GameObject Find(string path){
		return all.FirstOrDefault(g=>g.active && ("/"+g.path()).EndsWith("/"+path));
	}
	string path(){
		return transform.parent==null ? name : transform.parent.gameObject.path()+"/"+name;
	}
	internal override Object copy(){
		GameObject g = new GameObject(name){active = active, layer = layer};
		Transform t = g.transform;
		t.localPosition = transform.localPosition;
		t.localEulerAngles = transform.localEulerAngles;
		t.localScale = transform.localScale;
		foreach(Component c in comps.Skip(1)){
			g.add((Component)c.copy());
		}
		foreach(Transform c in transform.children){
			((GameObject)c.gameObject.copy()).transform.parent = t;
		}
		return g;
	}
	internal override void destroy(){
		base.destroy();
		all.Remove(this);
		foreach(Transform c in transform.children){
			c.gameObject.destroy();
		}
	}
}

public class Transform:Component{
	internal List<Transform> children = new List<Transform>();
	Transform up;
	public Vector3 localPosition, localEulerAngles, localScale = Vector3.one;

	public Transform parent{
		get{return up;}
		set{
			if(up!=null) up.children.Remove(this);
			up = value;
			if(up!=null) up.children.Add(this);
		}
	}
	/// <summary>
	/// This sums the local positions up the chain and ignores parent rotation and scale, which
	/// Unity applies.
	/// </summary>
	public Vector3 position{get{return up==null ? localPosition : up.position+localPosition;}}
	public Transform GetChild(int index){ return children[index]; }
	/// <summary>
	/// The angles are written as local ones, whereas Unity sets the world rotation, so the two
	/// differ under a rotated parent.
	/// </summary>
	public void LookAt(Vector3 target){
		Vector3 d = target+position*-1;
		float flat = (float)System.Math.Sqrt(d.x*d.x+d.z*d.z);
		localEulerAngles = new Vector3(-Mathf.Atan2(d.y,flat)/Mathf.Deg2Rad,Mathf.Atan2(d.x,d.z)/Mathf.Deg2Rad,0);
	}
}

public class Camera:Behaviour{
	public RenderTexture targetTexture;
	/// <summary>
	/// This returns an empty ray, unlike Unity, which casts from the camera through the point; the
	/// stub's Physics.Raycast ignores the ray and hits Input.under.
	/// </summary>
	public Ray ScreenPointToRay(Vector3 position){ return new Ray(); }
}
public class Projector:Behaviour{
	public Material material;
}
public class Renderer:Component{
	public Material material;
	public Material[] materials;
}
public class TextMesh:Component{
	public string text;
}
public class Material:Object{
	public Texture mainTexture;
	public void SetTexture(string name,Texture texture){
		if(name=="_MainTex") mainTexture = texture;
	}
}
public class Texture:Object{}
public class Texture2D:Texture{}
public class RenderTexture:Texture{}

public struct Vector3{
	public float x, y, z;
	public static readonly Vector3 zero = new Vector3(0,0,0), one = new Vector3(1,1,1);
	public Vector3(float x,float y,float z){ this.x = x; this.y = y; this.z = z; }
	public static Vector3 operator +(Vector3 a,Vector3 b){ return new Vector3(a.x+b.x,a.y+b.y,a.z+b.z); }
	public static Vector3 operator *(Vector3 a,float f){ return new Vector3(a.x*f,a.y*f,a.z*f); }
	public static Vector3 Lerp(Vector3 a,Vector3 b,float t){
		t = Mathf.Lerp(0,1,t);
		return a*(1-t)+b*t;
	}
	public override string ToString(){ return string.Format(CultureInfo.InvariantCulture,"({0:F1}, {1:F1}, {2:F1})",x,y,z); }
}
public struct Vector2{
	public float x, y;
	public Vector2(float x,float y){ this.x = x; this.y = y; }
	public float magnitude{get{return (float)System.Math.Sqrt(x*x+y*y);}}
}
public struct Color{
	public float r, g, b, a;
	public static readonly Color white = new Color{r = 1, g = 1, b = 1, a = 1};
}
public struct Ray{}
public struct RaycastHit{
	public Transform transform{get;internal set;}
}

public static class Mathf{
	public const float PI = (float)System.Math.PI, Deg2Rad = PI/180;
	public static int CeilToInt(float f){ return (int)System.Math.Ceiling(f); }
	public static float Atan2(float y,float x){ return (float)System.Math.Atan2(y,x); }
	public static float Cos(float f){ return (float)System.Math.Cos(f); }
	public static float Sin(float f){ return (float)System.Math.Sin(f); }
	public static float Lerp(float a,float b,float t){ return a+(b-a)*System.Math.Clamp(t,0f,1f); }
}
public static class Random{
	static System.Random random = new System.Random();
	public static int Range(int min,int max){ return random.Next(min,max); }
}

public enum RuntimePlatform{ OSXEditor, Android, LinuxPlayer }
public enum SystemLanguage{ Chinese, English }
public enum KeyCode{ None, Mouse0 }

public static class Application{
	public static RuntimePlatform platform{get{return RuntimePlatform.LinuxPlayer;}}
	public static SystemLanguage systemLanguage{
		get{return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName=="zh" ? SystemLanguage.Chinese : SystemLanguage.English;}
	}
	// the stand-in for the browser
	public static void OpenURL(string url){ Console.WriteLine("open "+url); }

	// for the host: Awake, Start and Update of active objects, then the coroutines that are due
	public static void RunFrames(int count){
		for(;count>0;count--){
			Time.frameCount++;
			foreach(MonoBehaviour b in behaviours(true)){
				if(b) b.frame();
			}
			foreach(MonoBehaviour b in behaviours(false)){
				b.step();
			}
			Input.released = KeyCode.None;
			Time.time += Time.deltaTime;
		}
	}
	static MonoBehaviour[] behaviours(bool activeOnly){
		return GameObject.all.Where(g=>g.active || !activeOnly).SelectMany(g=>g.comps.OfType<MonoBehaviour>()).ToArray();
	}
}
public static class Time{
	public static float deltaTime = 0.02f, time;
	internal static int frameCount;
}
public static class SystemInfo{
	public static string deviceUniqueIdentifier{get{return Environment.MachineName;}}
	public static string operatingSystem{get{return Environment.OSVersion.ToString();}}
}
public static class Screen{
	public static int height = 600;
}
public static class Debug{
	public static void Log(object message){ Console.WriteLine(message); }
}
public static class Input{
	public static KeyCode released;
	public static Transform under;
	public static Vector3 mousePosition;
	public static bool GetKeyUp(KeyCode key){ return key==released; }
}
public static class Physics{
	// hits what the host put under the pointer, where it is active and its layer is in the mask
	public static bool Raycast(Ray ray,out RaycastHit hit,float distance,int layerMask){
		hit = new RaycastHit();
		Transform t = Input.under;
		if(!t || !t.gameObject.active || (layerMask & 1<<t.gameObject.layer)==0){
			return false;
		}
		hit.transform = t;
		return true;
	}
}
public static class Resources{
	// a Texture2D named path where a file for path ships in the Resources folder
	public static Object Load(string path){
		string dir = Path.Combine(AppContext.BaseDirectory,"Resources",Path.GetDirectoryName(path));
		return Directory.Exists(dir) && Directory.GetFiles(dir,Path.GetFileName(path)+".*").Length>0 ? new Texture2D{name = path} : null;
	}
}

public class YieldInstruction{
	internal virtual bool due{get{return true;}}
}
public class WaitForEndOfFrame:YieldInstruction{
	int frame = Time.frameCount;
	/// <summary>
	/// This is due only on a later frame, whereas Unity resumes the routine at the end of the same
	/// frame.
	/// </summary>
	internal override bool due{get{return Time.frameCount>frame;}}
}
public class WaitForSeconds:YieldInstruction{
	float until;
	public WaitForSeconds(float seconds){ until = Time.time+seconds; }
	internal override bool due{get{return Time.time>=until;}}
}

public class WWWForm{
	internal List<KeyValuePair<string,string>> fields = new List<KeyValuePair<string,string>>();
	public void AddField(string name,string value){ fields.Add(new KeyValuePair<string,string>(name,value)); }
}
// posts the form and waits for the answer
public class WWW{
	static HttpClient http = new HttpClient();
	public string text = string.Empty, error;

	/// <summary>
	/// This blocks until the answer or the failure, unlike Unity's WWW, which downloads in the
	/// background while the caller waits on it.
	/// </summary>
	public WWW(string url,WWWForm form){
		try{
			HttpResponseMessage answer = http.Send(new HttpRequestMessage(HttpMethod.Post,url){Content = new FormUrlEncodedContent(form.fields)});
			answer.EnsureSuccessStatusCode();
			text = new StreamReader(answer.Content.ReadAsStream()).ReadToEnd();
		}catch(Exception e){
			error = e.Message;
		}
	}
}
}
