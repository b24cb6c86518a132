/*
 * Opens the store in the example's scene and drives it with Example.tap and Example.run, then
 * reads the listed buttons, the loading state and IAP's static fields. open resets IAP and sets
 * money, base kit and unlock before scene() builds the store, so the store opens with them. tap
 * redirects the console for one tap and its run, and leaves it redirected afterwards. The gift
 * tests start a GiftServer on a free loopback port, point IAP.urlServer at it and add gifts under
 * IAP.sysId.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

//the shadow and the store in the example's scene, driven by its frames and taps
public class StoreTests{

	/// <summary>
	/// These are the four buttons shown when nothing is owned; owning the base kit puts Unlock All
	/// in its place, as checked below.
	/// </summary>
	static readonly string[] firstPage = {"1,000 Coins $0.99","5,000 Coins $3.99","12,000 Coins $7.99","Base Kit $1.99"};

	static StoreKit open(int money = 0,bool baseKit = false,bool unlock = false){
		IAP.reset();
		IAP.money = money;
		IAP.baseKit = baseKit;
		IAP.unlock = unlock;
		StoreKit store = Example.scene();
		store.storeRun();
		Example.run(store);
		return store;
	}

	static string tap(StoreKit store,string name){
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		Example.tap(name);
		Example.run(store);
		return output.ToString();
	}

	[Fact]
	public void shadowsGetOwnCopiesAimAtTheParentAndRemoveOnlyThemselves(){
		Example.scene();
		Transform[] s = Example.shadows;
		Assert.NotSame(s[0].camera.targetTexture, s[1].camera.targetTexture);
		Assert.NotSame(s[0].GetComponent<Projector>().material, s[1].GetComponent<Projector>().material);
		foreach(Transform t in s){
			Material m = t.GetComponent<Projector>().material;
			Assert.NotNull(t.camera.targetTexture);
			Assert.NotSame(Example.shadowTex, t.camera.targetTexture);
			Assert.NotSame(Example.shadowMat, m);
			Assert.Same(t.camera.targetTexture, m.mainTexture);
			// x is rounded because the angle is computed in floats and comes out only near 45.
			Assert.Equal((45f,0f), ((float)System.Math.Round(t.localEulerAngles.x,3),t.localEulerAngles.y));
			// The shadow component is destroyed, so it converts to false, while the camera and the
			// projector stay.
			Assert.False((bool)t.GetComponent<shadow>());
			Assert.True(t.camera && t.GetComponent<Projector>());
		}
	}

	[Fact]
	public void openShowsTheFirstPageAndTheMoney(){
		StoreKit store = open(1234567);
		Assert.Same(store, IAP.store);
		Assert.Equal("Camera", store.transform.parent.name);
		Assert.Equal(Vector3.one, store.transform.localScale);
		Assert.Equal("1,234,567", store.money.text);
		Assert.Equal(firstPage, Example.buttons(store));
		Assert.Equal(new[]{"1,000 Coins $0.99","5,000 Coins $3.99","12,000 Coins $7.99","Unlock All $4.99"}, Example.buttons(open(0,true)));
	}

	[Fact]
	public void nextShowsTheUnlockPackAndSellOutOnceAllIsOwned(){
		StoreKit store = open();
		tap(store,"next");
		Assert.Equal(new[]{"Unlock All $4.99"}, Example.buttons(store));
		tap(store,"next");
		Assert.Equal(firstPage, Example.buttons(store));
		store = open(0,true,true);
		tap(store,"next");
		Assert.Empty(Example.buttons(store));
		Assert.EndsWith("/sellOut", Example.state(store));
	}

	[Fact]
	public void productOpensThePaymentPageForTheDevice(){
		StoreKit store = open();
		// The first printed line is the opened URL. It uses paypal under a non-Chinese UI culture
		// and alipay under zh-CN, which makes Application.systemLanguage Chinese; the culture is
		// put back in finally for later tests.
		Assert.Matches("^open http://\\S+\\?Pay=paypal&.*&No=Android\\d{6}\\w+$", tap(store,"coin1").Split('\n')[0]);
		CultureInfo culture = CultureInfo.CurrentUICulture;
		CultureInfo.CurrentUICulture = new CultureInfo("zh-CN");
		try{
			Assert.Matches("\\?Pay=alipay&.*&No=Android\\d{6}", tap(store,"coin2"));
		}finally{
			CultureInfo.CurrentUICulture = culture;
		}
	}

	[Fact]
	public void closeRemovesTheStore(){
		StoreKit store = open();
		tap(store,"closeStore");
		Assert.False((bool)store);
		Assert.Null(IAP.store);
		Assert.Null(GameObject.Find("StoreKit"));
	}

	[Fact]
	public void theGameReopensRefreshesAndRemovesTheStore(){
		IAP.reset();
		StoreKit store = Example.scene();
		store.gameObject.SendMessage("storeResume");
		Example.run(store);
		Assert.Same(store, IAP.store);
		Assert.Equal(firstPage, Example.buttons(store));
		IAP.baseKit = true;
		store.gameObject.SendMessage("operateFinished");
		Example.run(store);
		Assert.DoesNotContain("Base Kit $1.99", Example.buttons(store));
		IAP.store = null;//as the store's close leaves it
		store.gameObject.SendMessage("operateFinished");
		Assert.False((bool)store);
	}

	[Fact]
	public void moneyGiftIsTakenOnce(){
		GiftServer server = new GiftServer();
		IAP.urlServer = server.host;
		// GiftServer never removes a gift, so the second tap gets the same g1 line again; the
		// money staying at 1500 is therefore not the server's doing.
		server.add(IAP.sysId,"money","g1",1000);
		StoreKit store = open(500);
		tap(store,"gift");
		Assert.Equal((1500,"1,500"), (IAP.money,store.money.text));
		tap(store,"gift");
		Assert.Equal(1500, IAP.money);
		Assert.EndsWith("/giftNone", Example.state(store));
		server.stop();
	}

	[Fact]
	public void unlockAllGiftUnlocks(){
		GiftServer server = new GiftServer();
		IAP.urlServer = server.host;
		server.add(IAP.sysId,"unlockAll","g2",0);
		tap(open(),"gift");
		Assert.True(IAP.unlock);
		server.stop();
	}

	[Fact]
	public void unreachableGiftServerShowsGiftFailed(){
		GiftServer server = new GiftServer();
		IAP.urlServer = server.host;
		// The server is stopped before the tap, so the post fails and the loading state ends in
		// giftFailed.
		server.stop();
		StoreKit store = open();
		tap(store,"gift");
		Assert.EndsWith("/giftFailed", Example.state(store));
	}
}
