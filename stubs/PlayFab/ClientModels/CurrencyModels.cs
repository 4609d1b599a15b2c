// Stand-in for PlayFab SDK's ClientModels: virtual currency and inventory requests and results.
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class GetUserInventoryRequest { }
	public class GetUserInventoryResult { public Dictionary<string, int> VirtualCurrency; }
	public class AddUserVirtualCurrencyRequest { public int Amount; public string VirtualCurrency; }
	public class SubtractUserVirtualCurrencyRequest { public int Amount; public string VirtualCurrency; }
	public class ModifyUserVirtualCurrencyResult { public int BalanceChange; }
}
