/*
 * Serves the POS client's member-card and stored-value endpoints, all over HTTP POST. Card lookups
 * fetch a DataTable from bll, replace a null result with an empty table, name it, and return it as
 * a ToBinaryString string. Balance changes read a DTO from the posted body through GetPostData and
 * stop early when it is null. Otherwise they pass a message by ref to bll, so bll's text lands in
 * ResponseDto.message. CreateSavePay instead returns bll's WSResponse and turns any exception into
 * a failed one.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web.Http;
using JalviNo.eShop.PosModel;
using JalviNo.eShop.PosModel.common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.WEBSERVICE;
using EVMETOR.ISHOP4.WEBSERVICE.Model;
using EVMETOR.ISHOP4.WEBSERVICE.Model.Vip;

namespace EVMETOR.ESHOP5.PosApi
{
    /// <summary>
    /// POS升级接口
    /// </summary>
    public class POSVipController : POSControllerBase
    {

        [Trace(TraceLevel = TraceLevel.VIP)]
        [HttpPost]
        public string GetSingleAllVipCard(string cardId,bool isManageByArea,int vipFlag, string vipAccDctType, string branch_no)
        {
            var dt = bll.GetSingleAllVipCard(cardId, isManageByArea, vipFlag, vipAccDctType, branch_no);
            // A null table from bll becomes an empty one, so the TableName assignment below cannot
            // throw and the client always gets a serialized table.
            if (dt == null)
            {
                dt = new DataTable();
            }
            // The table is renamed after the action, whatever name bll gave it.
            dt.TableName = "GetSingleAllVipCard";
            return DataTableConvertor.ToBinaryString(dt);
        }


        [HttpPost]
        [Trace(TraceLevel = TraceLevel.VIP)]
        public string GetSingleVipCard(string cardId, bool isManageByArea, int vipFlag, string vipAccDctType, string branchNo)
        {
            var dt = bll.GetSingleVipCard(cardId, isManageByArea, vipFlag, vipAccDctType, branchNo);
            if (dt == null)
            {
                dt = new DataTable();
            }
            dt.TableName = "GetSingleVipCard";
            return DataTableConvertor.ToBinaryString(dt);
        }

        [Trace(TraceLevel = TraceLevel.VIP)]
        [HttpPost]
        public string GetSingleAllVipCardOther(string cardId, bool isManageByArea, int vipFlag, string vipAccDctType, string branch_no,bool cardNo)
        {
            // Same as GetSingleAllVipCard, but the extra cardNo flag is also passed to bll.
            var dt = bll.GetSingleAllVipCardOther(cardId, isManageByArea, vipFlag, vipAccDctType, branch_no,cardNo);
            if (dt == null)
            {
                dt = new DataTable();
            }
            // The result keeps the name GetSingleAllVipCard, so it cannot be told apart by name
            // from that action's table; GetSingleVipCardOther likewise reuses GetSingleVipCard.
            dt.TableName = "GetSingleAllVipCard";
            return DataTableConvertor.ToBinaryString(dt);
        }
  

        [HttpPost]
        [Trace(TraceLevel = TraceLevel.VIP)]
        public string GetSingleVipCardOther(string cardId, bool isManageByArea, string vipAccDctType, string branchNo,bool cardNo)
        {
            // This variant takes no vipFlag; the other four values and cardNo go to bll.
            var dt = bll.GetSingleVipCardOther(cardId, isManageByArea, vipAccDctType,branchNo,cardNo);
            if (dt == null)
            {
                dt = new DataTable();
            }
            dt.TableName = "GetSingleVipCard";
            return DataTableConvertor.ToBinaryString(dt);
        }

        [Trace(TraceLevel = TraceLevel.VIP)]
        [HttpPost]
        public ResponseDto<decimal> SavCardPlusAmtBySpecial(string mess)
        {
            // mess arrives from the request and is passed by ref, so bll sees the caller's text
            // and may replace it before it is copied into message.
            var rsp = new ResponseDto<decimal>();
            var savDTO = this.GetPostData<SavCardPlusAmtBySpecialDTO>();
            // A missing body yields Result 0 with the message savDTO:null, and bll is never
            // called.
            if (savDTO == null)
            {
                return new ResponseDto<decimal>() { Result = 0, message = "savDTO:null" };
            }
            rsp.Result = bll.SavCardPlusAmtBySpecial(savDTO, ref mess);
            rsp.message = mess;
            return rsp;
        }


        [HttpPost]
        [Trace(TraceLevel = TraceLevel.VIP | TraceLevel.PAY)]
        public ResponseDto<decimal> SavCardAddAmtBySpecial(string mess)
        {
            var rsp = new ResponseDto<decimal>();
            var savDTO = this.GetPostData<SavCardAddAmtBySpecialDTO>();
            // Here the null case returns rsp with Result left at its default of 0 and only the
            // message set.
            if (savDTO == null)
            {
                rsp.message = "SavCardAddAmtBySpecialDTO:null";
                return rsp;
            }
            rsp.Result = bll.SavCardAddAmtBySpecial(savDTO, ref mess);
            rsp.message = mess;
            return rsp;
        }

        [Trace(TraceLevel = TraceLevel.VIP | TraceLevel.PAY)]
        [HttpPost]
        public ResponseDto<decimal> SavCardRerutnAddAmtBySpecial()
        {
            var rsp = new ResponseDto<decimal>();
            var savDTO = this.GetPostData<SavCardRerutnAddAmtBySpecialDTO>();
            if (savDTO == null)
            {
                rsp.message = "SavCardRerutnAddAmtBySpecialDTO:null";
                return rsp;
            }
            // This variant takes no mess argument, so the ref message starts empty.
            string mess = string.Empty;
            rsp.Result = bll.SavCardRerutnAddAmtBySpecial(savDTO, ref mess);
            rsp.message = mess;
            return rsp;
        }

        [HttpPost]
        [Trace(TraceLevel = TraceLevel.PAY)]
        public bool CheckSavPay(string flowNO,decimal payAmt)
        {
            // The description comes from the posted body as a plain string, while flowNO and
            // payAmt come from the request arguments.
            string desc = this.GetPostData<string>();

            return bll.CheckSavPay(flowNO, desc, payAmt);
        }

        [HttpPost]
        [Trace(TraceLevel = TraceLevel.VIP)]
        public bool InsertVipAccList( string  card_id ,  string  card_no ,  string  vip_type ,  string  branch_no ,  string  flow_no ,  decimal  acc_num ,  string  oper_id ,  string  oper_date ,  decimal  sale_amount,string memo="")
        {
            // memo defaults to an empty string, so clients may omit it; every other value is
            // passed to bll unchanged.
            return bll.InsertVipAccList(card_id, card_no, vip_type, branch_no, flow_no, acc_num, oper_id, oper_date, sale_amount, memo);
        }


        [HttpPost]
        [Trace(TraceLevel = TraceLevel.VIP | TraceLevel.PAY)]
        public decimal GetVipCurConsumeAcc(bool isStore)
        {
            TwoDataTableDto model = this.GetPostData<TwoDataTableDto>();
            // Two tables are posted together in one TwoDataTableDto; a missing body returns 0
            // without calling bll, so a 0 result does not by itself show that bll ran.
            if (model == null)
            {
                return 0;
            }
            return bll.GetVipCurConsumeAcc(model.dataTableOne,model.dataTableTwo,isStore);
        }

        [Trace(TraceLevel = TraceLevel.PAY)]
        [HttpPost]
        public WSResponse CreateSavePay()
        {
            var rsp = new WSResponse();
            // Both the body read and the bll call sit inside try, so an exception from either is
            // reported in the response instead of escaping.
            try
            {
                PosPayData hqJfPayAdd = this.GetPostData<PosPayData>();
                rsp = bll.CreateSavePay(hqJfPayAdd);
            }
            catch (System.Exception ex)
            {
                // rsp is still the fresh WSResponse here, because the assignment from bll only
                // happens once CreateSavePay returns; the flags and the exception text are set on
                // it.
                rsp.Success = false;
                rsp.IsError = true;
                rsp.Message = ex.Message;
            }           
            return rsp;
        }
    }
}
