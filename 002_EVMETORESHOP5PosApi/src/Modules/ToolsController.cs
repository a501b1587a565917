/*
 * Serves a POS tools client with HTTP POST endpoints for reference data, member cards,
 * stored-value top-ups, item maintenance and operator rights. Each action takes its simple
 * arguments from the request and reads any complex object from the posted body through
 * GetPostData. It hands both to the inherited bll, or to CommonBLL for sheet numbers. Table
 * results are turned into a string by DataTableConvertor.ToBinaryString, so the client decodes
 * that form rather than rows, while scalar results go back directly. Actions keep no state between
 * calls and need no particular order, and each Trace attribute tags the action with a TraceLevel
 * category.
 */
using System.Data;
using JalviNo.eShop.FrameWorkLib;

using System.Web.Http;
using JalviNo.eShop.PosModel;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.WEBSERVICE;
using JalviNo.eShop.PosModel.common;
using EVMETOR.ISHOP4.WEBSERVICE.Model;
using EVMETOR.ISHOP4.WEBSERVICE.Model.Vip;

namespace EVMETOR.ESHOP5.PosApi.Modules
{
	/// <summary>
	/// POS升级接口
	/// </summary>
	public class ToolsController : POSControllerBase
	{
		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetSystemData()
		{
			// The table from bll is serialized whole, and every table-returning action below
			// repeats this call-then-convert pattern.
			DataTable dt = bll.GetSystemData();
			return DataTableConvertor.ToBinaryString(dt);
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Other)]
		public string GetItemCls()
		{
			DataTable dt = bll.GetItemCls();
			return DataTableConvertor.ToBinaryString(dt);
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetItemBrand()
		{
			DataTable dt = bll.GetItemBrand();
			return DataTableConvertor.ToBinaryString(dt);
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public string GetVipType()
		{
			DataTable dt = bll.GetVipType();
			return DataTableConvertor.ToBinaryString(dt);
		}


		[HttpPost]
		[Trace(TraceLevel = TraceLevel.VIP)]
		public string GetVipInfoByType(string cardType, string comFlag, string maxId,string minId, string keyWord,bool isPreCard=false)
		{
			// isPreCard defaults to false, so a client may leave it out; all six values are passed
			// to bll untouched.
			DataTable dt = bll.GetVipInfoByType(cardType, comFlag, maxId, minId, keyWord, isPreCard);
			return DataTableConvertor.ToBinaryString(dt);
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public string GetVipInfoByCardID(string cardId)
		{
			DataTable dt = bll.GetVipInfoByCardID(cardId);
			return DataTableConvertor.ToBinaryString(dt);
		}
		#region saveMoney


		[HttpPost]
		[Trace(TraceLevel = TraceLevel.VIP)]
		public ResponseDto<string> SaveMoney(decimal saveMoney, string operId)
		{
			var rsp = new ResponseDto<string>();
			// The top-up details come from the posted body as a SavCardAddAmtDTO, while operId
			// comes from the request arguments.
			SavCardAddAmtDTO savDTO = this.GetPostData<SavCardAddAmtDTO>();
			var message = string.Empty;
			// bll reports its text through message by ref, and that text becomes Result whether
			// the save succeeded or not, so clients read success first.
			rsp.success = bll.SaveMoney(savDTO, operId, ref message);
			rsp.Result = message;
			return rsp;
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public ResponseDto<string> SaveMoneyNew(decimal saveMoney,decimal realAmt, string payType, decimal sendAcc, string branchNo, string operId,decimal sendCnt, decimal sendAmt)
		{
			var rsp = new ResponseDto<string>();
			// Unlike SaveMoney, the posted body here is the member record, and the amounts, pay
			// type, branch and send counts arrive as separate arguments.
			VipDTO vip = this.GetPostData<VipDTO>();
			string message = string.Empty;
			string mktMessage = string.Empty;
			rsp.success = bll.SaveMoney(vip, saveMoney,realAmt,payType, sendAcc, branchNo, operId, ref mktMessage, ref message,sendCnt,sendAmt);
			// A mktMessage that is null, empty or only spaces counts as blank, so message is
			// returned; any other text replaces message entirely.
			if (!string.IsNullOrWhiteSpace(mktMessage))
				rsp.Result = mktMessage;
			else
				rsp.Result = message;
			return rsp;
		}

		#endregion

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.VIP)]
		public string GetOneVipComflag(string cardID, bool isPreCard = false)
		{
			// Omitting isPreCard sends false to bll; the string from bll is returned as is, not as
			// a serialized table.
			return bll.GetOneVipComflag(cardID, isPreCard);
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public bool UpdateComFlag(string cardID, bool isPreCard = false)
		{
			return bll.UpdateComFlag(cardID, isPreCard);
		}

		[Trace(TraceLevel = TraceLevel.ITEM)]
		[HttpPost]
		public bool ExistItemNo(string itemNo)
		{
			// These three Exist checks each pass one value through and return bll's bool
			// unchanged, so a client can check a value before InsertItemInfoFS.
			return bll.ExistItemNo(itemNo);
		}


		[HttpPost]
		[Trace(TraceLevel = TraceLevel.ITEM)]
		public bool ExistItemName(string itemName)
		{
			return bll.ExistItemName(itemName);
		}

		[Trace(TraceLevel = TraceLevel.ITEM)]
		[HttpPost]
		public bool ExistBarCode(string barCode)
		{
			return bll.ExistBarCode(barCode);
		}

		/// <summary>
		/// These attributes still apply to InsertItemInfoFS, because the #region line is a
		/// preprocessor directive and does not detach them from the method.
		/// </summary>
		[Trace(TraceLevel = TraceLevel.ITEM)]
		[HttpPost]
		#region item
		public bool InsertItemInfoFS()
		{

			// The whole item record comes from the posted body and bll's bool is returned
			// unchanged; UpdateItemInfoFS below reads the same DTO type.
			ItemInfoFSDto entity = this.GetPostData<ItemInfoFSDto>();
			return bll.InsertItem(entity);
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.ITEM)]
		public bool UpdateItemInfoFS()
		{
			ItemInfoFSDto entity = this.GetPostData<ItemInfoFSDto>();
			return bll.UpdateItem(entity);
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetNormalCounterByStatus(string strStatus, string strType)
		{
			return DataTableConvertor.ToBinaryString(bll.GetNormalCounterByStatus(strStatus, strType));
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Other)]
		public string GetItemSeason()
		{
			// The literal "eShopFS5" goes to bll here and in GetItemMater and GetColorGroupDetail,
			// while GetColorGroup and the size-group calls take no such value.
			return DataTableConvertor.ToBinaryString(bll.GetItemSeason("eShopFS5"));
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetItemMater()
		{
			return DataTableConvertor.ToBinaryString(bll.GetItemMater("eShopFS5"));
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Other)]
		public string GetColorGroup()
		{
			return DataTableConvertor.ToBinaryString(bll.GetColorGroup());
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetColorGroupDetail(string colorGroup)
		{
			return DataTableConvertor.ToBinaryString(bll.GetColorGroupDetail(colorGroup, "eShopFS5"));
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Other)]
		public string GetSizeGroup()
		{
			return DataTableConvertor.ToBinaryString(bll.GetSizeGroup());
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string Getlining()
		{
			return DataTableConvertor.ToBinaryString(bll.Getlining());
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetSizeGroupDetail(string sizeGroup)
		{
			return DataTableConvertor.ToBinaryString(bll.GetSizeGroupDetail(sizeGroup));
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Other)]
		public string GetZJMCode(string strChar)
		{
			// Returns bll's string directly instead of a serialized table.
			return bll.getZJMCode(strChar);
		}
		#endregion
		/// <summary>
		/// Unlike its neighbours this action carries no Trace attribute, and it always passes an
		/// empty string as bll's second argument.
		/// </summary>
		[HttpPost]
		public string GetCashierInfo(string operId)
		{
			return DataTableConvertor.ToBinaryString(bll.GetCashierInfo(operId, ""));
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Other)]
		public string GetBranchByOperId(string operId)
		{
			return DataTableConvertor.ToBinaryString(bll.GetBranchByOperId(operId));
		}

		[Trace(TraceLevel = TraceLevel.Sys)]
		[HttpPost]
		public string GetGrantByOperId(string operId)
		{
			// Operator rights are tagged Sys rather than Other, as is IsAreaRoleByOperId below.
			return DataTableConvertor.ToBinaryString(bll.GetGrantByOperId(operId));
		}

		[Trace(TraceLevel = TraceLevel.Sys)]
		[HttpPost]
		public bool IsAreaRoleByOperId(string operId)
		{
			return bll.IsAreaRoleByOperId(operId);
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.VIP)]
		public decimal GetSendAmt(decimal storeMoney,string branchNo, string cardId, string cardType)
		{
			// All four arguments go to bll unchanged, and the amount is returned as a plain
			// decimal, not wrapped in ResponseDto.
			return bll.GetSendAmt(storeMoney, branchNo, cardId, cardType);
		}

		#region savemoney
		[HttpPost]
		[Trace(TraceLevel = TraceLevel.VIP)]
		public decimal GetRechargeSentAcc(decimal rechareAmt, decimal sendAmt, string branchNo)
		{
			// The three GetRecharge actions share one signature and differ only in which bll
			// calculation they call; rechareAmt is passed through as spelled.
			return bll.GetRechargeSentAcc(rechareAmt, sendAmt, branchNo);
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public decimal GetRechargeSentAccType(decimal rechareAmt, decimal sendAmt, string branchNo)
		{
			return bll.GetRechargeSentAccType(rechareAmt, sendAmt, branchNo);
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public decimal GetRechargeSendCnt(decimal rechareAmt, decimal sendAmt, string branchNo)
		{
			return bll.GetRechargeSendCnt(rechareAmt, sendAmt, branchNo);
		}
		#endregion

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.Sheet)]
		public string GetSheetNo(string sheetType, string branchNo)
		{
			// Sheet numbers come from the static CommonBLL rather than the controller's bll, keyed
			// by sheet type and branch.
			return CommonBLL.GetSheetNo(sheetType, branchNo);
		}

		[Trace(TraceLevel = TraceLevel.VIP)]
		[HttpPost]
		public string GetVipTypeDiscountByCardNo(string cardType, string nowAccNum, string accNum, string vipAccDctType)
		{
			return DataTableConvertor.ToBinaryString(bll.GetVipTypeDiscountByCardNo(cardType, nowAccNum, accNum, vipAccDctType));
		}

		[HttpPost]
		[Trace(TraceLevel = TraceLevel.VIP)]
		public string GetVipInfoByCardNo(string cardNo)
		{
			// The action name differs from the bll method it calls, GetVipInfoByCardNoByTools.
			return DataTableConvertor.ToBinaryString(bll.GetVipInfoByCardNoByTools(cardNo));
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string AutoItemNo(string supSet,string clsNo,string autoFlg)
		{
			// AutoItemNo and AutoItemNoNew both call bll.AutoItemNo, with three and five arguments
			// respectively; the newer form adds supNo and newAutoFunc.
			return bll.AutoItemNo(supSet, clsNo, autoFlg);
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string AutoWeightNoCustomApp()
		{
		    return bll.AutoWeightNoCustomApp();
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string AutoItemNoNew(string supSet, string clsNo, string autoFlg,string supNo,string newAutoFunc)
		{
			return bll.AutoItemNo(supSet, clsNo, autoFlg, supNo, newAutoFunc);
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetLeaguerTypeItemList(string typeNo)
		{
			return DataTableConvertor.ToBinaryString(bll.GetLeaguerTypeItemList(typeNo));
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetSupSaleWay(string supcustNo)
		{
			// Returns bll's string as is, while GetSupCustInfoByID below returns the supplier
			// record as a serialized table.
			return bll.GetSupSaleWay(supcustNo);
		}


		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetSupCustInfoByID(string supcustNo)
		{
			return DataTableConvertor.ToBinaryString(bll.GetSupCustInfoByID(supcustNo));
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetItemClsByID(string itemCls)
		{
			return DataTableConvertor.ToBinaryString(bll.GetItemClsByID(itemCls));
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetBrandByID(string itemBrand)
		{
			// The action name drops "Item", but it calls bll.GetItemBrandByID.
			return DataTableConvertor.ToBinaryString(bll.GetItemBrandByID(itemBrand));
		}

		[Trace(TraceLevel = TraceLevel.Other)]
		[HttpPost]
		public string GetPaymentInfo(string strWhere)
		{
			return DataTableConvertor.ToBinaryString(bll.GetPaymentInfo(strWhere));
		}
	}
}
