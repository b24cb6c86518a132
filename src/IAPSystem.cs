using UnityEngine;

//the game's system object: IAP.manager, IAP.menu and IAP.system, answering the store's messages
public class IAPSystem : MonoBehaviour{

	void Awake(){
		IAP.manager = IAP.menu = IAP.system = gameObject;
	}

	void giftWarning(string B){
		ToolBinding.alert(B,"Gift","Check the gifts for this device?","OK");
	}

	void restoreWarning(string B){
		ToolBinding.alert(B,"Restore","Restore the purchases?","OK");
	}

	void paid_money(int add){
		IAP.moneyChange(add);
	}

	void paid_unlockAll(){
		IAP.unlock = true;
	}
}
