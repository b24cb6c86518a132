// Stand-in for the game's gift server: answers POST /badminton/gift.php on 127.0.0.1 with the lines
// "kind|id|amount" held for the SysID posted. Gifts come from the web payment, so it holds none
// until a caller adds one.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Web;

public class GiftServer{

	HttpListener listener = new HttpListener();
	Dictionary<string,string> gifts = new Dictionary<string,string>();
	public string host;

	public GiftServer(){
		TcpListener free = new TcpListener(IPAddress.Loopback,0);
		free.Start();
		host = "127.0.0.1:"+((IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		listener.Prefixes.Add("http://"+host+"/");
		listener.Start();
		listener.BeginGetContext(answer,null);
	}

	public void add(string sysId,string kind,string id,int amount){
		lock(gifts){
			gifts[sysId] = gifts.GetValueOrDefault(sysId)+kind+"|"+id+"|"+amount+"\n";
		}
	}

	public void stop(){
		listener.Close();
	}

	void answer(System.IAsyncResult result){
		if(!listener.IsListening){
			return;
		}
		HttpListenerContext context = listener.EndGetContext(result);
		listener.BeginGetContext(answer,null);
		string lines = null;
		if(context.Request.HttpMethod=="POST" && context.Request.Url.AbsolutePath=="/badminton/gift.php"){
			string sysId = HttpUtility.ParseQueryString(new StreamReader(context.Request.InputStream).ReadToEnd())["SysID"];
			lock(gifts){
				lines = gifts.GetValueOrDefault(sysId ?? string.Empty,string.Empty);
			}
		}else{
			context.Response.StatusCode = 404;
		}
		byte[] body = Encoding.UTF8.GetBytes(lines ?? string.Empty);
		context.Response.OutputStream.Write(body,0,body.Length);
		context.Response.Close();
	}
}
