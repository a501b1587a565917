-- The main catalog (eshop5): the tables the application and its lower layers read and write,
-- the product's own base rows, and the procedures and functions the program calls. Amounts and
-- quantities are numeric(16,4).

-- System settings, one value per setting id (SysSettingService).
CREATE TABLE t_sys_system (
    sys_var_id varchar(50) NOT NULL PRIMARY KEY,
    sys_var_value nvarchar(500) NULL
)
GO

-- Operators; the flags are "1" for yes (OperGrantService, OperService).
CREATE TABLE t_sys_operator (
    oper_id varchar(10) NOT NULL PRIMARY KEY,
    branch_no varchar(10) NULL,
    super_grant_flag char(1) NULL,
    stock_flag char(1) NULL,
    other_stock_flag char(1) NULL,
    -- The POS: the operator's name and role (t_sys_role).
    oper_name nvarchar(50) NULL,
    role_id varchar(10) NULL
)
GO

-- Price rights of operators, one row per right, named like its PriceGrantType member.
CREATE TABLE t_sys_oper_price_grant (
    oper_id varchar(10) NOT NULL,
    grant_type varchar(30) NOT NULL,
    PRIMARY KEY (oper_id, grant_type)
)
GO

-- Sheet number counters, one per sheet type and branch (SheetNoService).
CREATE TABLE t_sys_sheet_no (
    sheet_type varchar(10) NOT NULL,
    branch_no varchar(10) NOT NULL,
    sheet_value int NOT NULL,
    PRIMARY KEY (sheet_type, branch_no)
)
GO

-- Report grid columns per grid flag and operator ('' for every operator).
CREATE TABLE t_sys_grid_column_setting (
    flag varchar(50) NOT NULL,
    operId varchar(10) NOT NULL,
    field varchar(50) NOT NULL,
    title nvarchar(100) NULL,
    width int NOT NULL,
    align varchar(10) NULL,
    halign varchar(10) NULL,
    formatter varchar(20) NULL,
    editor varchar(50) NULL,
    sortable varchar(1) NULL,
    hidden varchar(1) NULL,
    checkbox varchar(1) NULL,
    isPrint varchar(1) NULL,
    styler varchar(200) NULL,
    orderIndex int NOT NULL,
    PRIMARY KEY (flag, operId, field)
)
GO

-- Branches. Reports join it to tables that share none of its column names (flow_id, oper_type,
-- ope_date, oper_des, card_id, rebate_status), since their SQL leaves those unqualified.
CREATE TABLE t_bd_branch_info (
    branch_no varchar(10) NOT NULL PRIMARY KEY,
    branch_name nvarchar(100) NULL,
    branch_clsno varchar(20) NULL,
    trade_type char(1) NULL,
    branch_header varchar(10) NULL,
    IsClose char(1) NULL,
    apply_branch_no varchar(10) NULL,
    branch_man nvarchar(50) NULL,
    branch_tel varchar(30) NULL,
    is_sup_visible char(1) NULL
)
GO

-- Suppliers (supcust_flag 'S') and customers.
CREATE TABLE t_bd_supcust_info (
    supcust_no varchar(20) NOT NULL,
    supcust_flag char(1) NOT NULL,
    sup_name nvarchar(100) NULL,
    -- How a supplier sells: '1' buy-out, '2' consignment, '3' joint counter.
    sale_way char(1) NULL,
    PRIMARY KEY (supcust_no, supcust_flag)
)
GO

CREATE TABLE t_bd_item_info (
    item_no varchar(20) NOT NULL PRIMARY KEY,
    item_subno varchar(30) NULL,
    item_name nvarchar(100) NULL,
    item_clsno varchar(20) NULL,
    item_brand varchar(20) NULL,
    main_supcust varchar(20) NULL,
    unit_no nvarchar(10) NULL,
    item_size nvarchar(30) NULL,
    year_no varchar(10) NULL,
    season_no varchar(10) NULL,
    price numeric(16,4) NULL,
    sale_price numeric(16,4) NULL,
    vip_price numeric(16,4) NULL,
    item_picture varchar(200) NULL,
    build_date varchar(10) NULL,
    -- Age group, price feature and the item attribute codes 1 to 15 (historical stock analysis).
    age_id varchar(10) NULL,
    price_feature_id varchar(10) NULL,
    pro_code1 varchar(20) NULL, pro_code2 varchar(20) NULL, pro_code3 varchar(20) NULL,
    pro_code4 varchar(20) NULL, pro_code5 varchar(20) NULL, pro_code6 varchar(20) NULL,
    pro_code7 varchar(20) NULL, pro_code8 varchar(20) NULL, pro_code9 varchar(20) NULL,
    pro_code10 varchar(20) NULL, pro_code11 varchar(20) NULL, pro_code12 varchar(20) NULL,
    pro_code13 varchar(20) NULL, pro_code14 varchar(20) NULL, pro_code15 varchar(20) NULL,
    -- Items entered at the POS (fashion): barcode, mnemonic code (pinyin initials), colour and
    -- size group, material and lining (codes of t_bd_base_code).
    barcode varchar(30) NULL,
    item_zjm varchar(50) NULL,
    color_group varchar(20) NULL,
    size_group varchar(20) NULL,
    mater_no varchar(20) NULL,
    lining_no varchar(20) NULL
)
GO

CREATE TABLE t_bd_season_code (
    season_id varchar(10) NOT NULL PRIMARY KEY,
    season_name nvarchar(50) NULL
)
GO

-- Branch prices; sale_flag is the sale state '0' to '3', price the branch's purchase price
-- (when NULL, the item's price applies).
CREATE TABLE t_pc_branch_price (
    branch_no varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    sale_flag char(1) NULL,
    price numeric(16,4) NULL,
    PRIMARY KEY (branch_no, item_no)
)
GO

CREATE TABLE t_im_branch_stock (
    branch_no varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    stock_qty numeric(16,4) NULL,
    PRIMARY KEY (branch_no, item_no)
)
GO

-- Stock limits (存量指标) per branch and item.
CREATE TABLE t_im_stock_target (
    branch_no varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    max_qty numeric(16,4) NOT NULL,
    PRIMARY KEY (branch_no, item_no)
)
GO

-- Goods movements; trans_no 'PI' purchase in, 'RO' purchase return, 'DI' transfer in, 'DO'
-- transfer out, 'OO' adjustment. sheet_qty and sheet_amt are positive, except that adjustments
-- carry their sign.
CREATE TABLE t_im_flow (
    branch_no varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    supcust_no varchar(20) NULL,
    oper_date datetime NOT NULL,
    trans_no varchar(10) NOT NULL,
    sheet_qty numeric(16,4) NULL,
    sheet_amt numeric(16,4) NULL
)
GO

-- Daily purchase-sale-stock totals. oper_date is 'yyyy-MM-dd' text, compared as text.
CREATE TABLE t_da_jxc_daysum (
    branch_no varchar(10) NOT NULL,
    oper_date varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    main_sup varchar(20) NULL,
    init_qty numeric(16,4) NULL,
    pos_qty numeric(16,4) NULL,
    pos_amt numeric(16,4) NULL,
    pos_ret_qty numeric(16,4) NULL,
    pos_ret_amt numeric(16,4) NULL,
    pos_send_qty numeric(16,4) NULL,
    cost_price numeric(16,4) NULL,
    PRIMARY KEY (branch_no, oper_date, item_no)
)
GO

-- Daily retail totals.
CREATE TABLE t_rm_daysum (
    branch_no varchar(10) NOT NULL,
    oper_date datetime NOT NULL,
    item_no varchar(20) NOT NULL,
    sale_qty numeric(16,4) NULL,
    ret_qty numeric(16,4) NULL,
    sale_amt numeric(16,4) NULL,
    ret_amt numeric(16,4) NULL,
    cost_price numeric(16,4) NULL,
    PRIMARY KEY (branch_no, oper_date, item_no)
)
GO

-- Payment lines of sales (flow_id numbers the lines of a flow). No rebate_amt or sale_amt:
-- the rebate reports leave those unqualified.
CREATE TABLE t_rm_payflow (
    flow_no varchar(30) NOT NULL,
    flow_id int NOT NULL,
    branch_no varchar(10) NULL,
    card_id varchar(30) NULL,
    PRIMARY KEY (flow_no, flow_id)
)
GO

-- Members. No rebate_amt or sale_amt, as above. vip_type is the member level, branch_no the
-- member's branch, rebate_balance the rebates paid out to the member (pr_vip_rebate_plan_save).
CREATE TABLE t_rm_vip_info (
    card_id varchar(30) NOT NULL PRIMARY KEY,
    vip_name nvarchar(50) NULL,
    vip_type varchar(10) NULL,
    branch_no varchar(10) NULL,
    rebate_balance numeric(16,4) NULL,
    -- The POS: card_no is the number printed on the card; card_status '0' normal, '1' lost,
    -- '2' stopped; pre_flag '1' a pre-made card not yet sold; the card is valid through
    -- vip_end_date (NULL: always); residual_amt is the stored value, residual_cnt the uses left,
    -- acc_num the current and total_acc_num the accumulated points; com_flag '1' when the POS
    -- has downloaded the card since its last change.
    card_no varchar(30) NULL,
    mobile varchar(20) NULL,
    card_status char(1) NULL,
    pre_flag char(1) NULL,
    vip_end_date datetime NULL,
    residual_amt numeric(16,4) NULL,
    residual_cnt numeric(16,4) NULL,
    acc_num numeric(16,4) NULL,
    total_acc_num numeric(16,4) NULL,
    com_flag char(1) NULL
)
GO

-- Member levels.
CREATE TABLE t_rm_vip_type (
    type_id varchar(10) NOT NULL PRIMARY KEY,
    type_name nvarchar(50) NULL,
    saving_flag char(1) NULL,
    memo nvarchar(200) NULL,
    branch_clsno varchar(20) NULL,
    -- Discount rate of the level, e.g. 0.95.
    discount numeric(16,4) NULL
)
GO

-- Member account movements; oper_type '0' and '2' are sales.
CREATE TABLE t_rm_vip_acclist (
    flow_id numeric(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    branch_no varchar(10) NULL,
    flow_no varchar(30) NULL,
    oper_type char(1) NULL,
    ope_date datetime NULL,
    oper_des nvarchar(50) NULL,
    card_id varchar(30) NULL,
    -- The POS (PosServiceBll): oper_type '1' recharge, '3' refund of a stored-value payment,
    -- '4' special top-up, '5' points payment, '6' recharge bonus. The changes of the card's
    -- points (acc_num), stored value (sav_amt) and uses (sav_cnt), signed; sale_amount the sale;
    -- real_amt and pay_way what a recharge was paid with.
    card_no varchar(30) NULL,
    vip_type varchar(10) NULL,
    oper_id varchar(10) NULL,
    acc_num numeric(16,4) NULL,
    sale_amount numeric(16,4) NULL,
    sav_amt numeric(16,4) NULL,
    sav_cnt numeric(16,4) NULL,
    real_amt numeric(16,4) NULL,
    pay_way varchar(10) NULL,
    memo nvarchar(100) NULL
)
GO

-- Rebate settings, one row per setting id and branch ('sale_vip_rebate': start date of the head
-- office; 'rebate_break': last flow_id computed for a branch).
CREATE TABLE t_vip_rebate_system_set (
    sys_var_id varchar(50) NOT NULL,
    branch_no varchar(10) NOT NULL,
    sys_var_value nvarchar(200) NULL,
    oper_date datetime NULL,
    flow_id numeric(18,0) NULL,
    PRIMARY KEY (sys_var_id, branch_no)
)
GO

-- Computed rebates per sale and plan; rebate_status '0' unpaid, '1' paid (by rebate_oper at
-- rebate_date).
CREATE TABLE t_vip_rebate_sale_compute (
    flow_no varchar(30) NOT NULL,
    plan_no varchar(20) NOT NULL,
    branch_no varchar(10) NULL,
    card_id varchar(30) NULL,
    oper_date datetime NULL,
    sale_amt numeric(16,4) NULL,
    rebate_amt numeric(16,4) NULL,
    rebate_status char(1) NULL,
    rebate_oper varchar(10) NULL,
    rebate_date datetime NULL,
    PRIMARY KEY (flow_no, plan_no)
)
GO

-- Rebate plans; approve_flag '0' new, '1' approved, '2' stopped.
CREATE TABLE t_vip_rebate_plan_master (
    plan_no varchar(20) NOT NULL PRIMARY KEY,
    plan_name nvarchar(100) NULL,
    approve_flag char(1) NULL,
    begin_date datetime NULL,
    end_date datetime NULL,
    plan_limit char(1) NULL,
    plan_conditions nvarchar(500) NULL,
    vip_group varchar(200) NULL,
    reward_ratio numeric(16,4) NOT NULL,
    memo nvarchar(200) NULL,
    oper_man varchar(10) NULL,
    oper_date datetime NULL,
    vip_type varchar(200) NULL,
    spec_flag varchar(10) NULL,
    check_flag varchar(10) NULL,
    check_items varchar(200) NULL,
    confirm_man varchar(10) NULL,
    confirm_date datetime NULL,
    stop_man varchar(10) NULL,
    stop_date datetime NULL
)
GO

CREATE TABLE t_vip_rebate_plan_branch (
    plan_no varchar(20) NOT NULL,
    branch_no varchar(10) NOT NULL,
    PRIMARY KEY (plan_no, branch_no)
)
GO

CREATE TABLE t_vip_rebate_plan_range (
    plan_no varchar(20) NOT NULL,
    code_no varchar(20) NOT NULL,
    PRIMARY KEY (plan_no, code_no)
)
GO

CREATE TABLE t_vip_rebate_plan_exclude (
    plan_no varchar(20) NOT NULL,
    item_no varchar(20) NOT NULL,
    PRIMARY KEY (plan_no, item_no)
)
GO

-- Repeat-purchase plans; approve_flag '0' new, '1' approved, '2' stopped.
CREATE TABLE t_vip_repurchase_plan_master (
    plan_no varchar(20) NOT NULL PRIMARY KEY,
    plan_name nvarchar(100) NULL,
    plan_memo nvarchar(200) NULL,
    approve_flag char(1) NULL,
    begin_date datetime NULL,
    end_date datetime NULL,
    branch_list varchar(1000) NULL,
    oper_man varchar(10) NULL,
    oper_date datetime NULL,
    vip_type varchar(200) NULL,
    chk_amt varchar(10) NULL,
    chk_acc varchar(10) NULL,
    chk_cert varchar(10) NULL,
    chk_jc varchar(10) NULL,
    purchase_num numeric(16,4) NULL,
    send_acc numeric(16,4) NULL,
    send_amt numeric(16,4) NULL,
    confirm_man varchar(10) NULL,
    confirm_date datetime NULL,
    stop_man varchar(10) NULL,
    stop_date datetime NULL
)
GO

CREATE TABLE t_vip_repurchase_plan_cert (
    plan_no varchar(20) NOT NULL,
    cert_code varchar(20) NOT NULL,
    send_num numeric(16,4) NULL,
    PRIMARY KEY (plan_no, cert_code)
)
GO

-- Member marketing groups. Their conditions: the member levels (vip_type, 'ALL' or a comma list)
-- and the members' branch (branch_no, a prefix; empty for all).
CREATE TABLE t_vip_marketing_group_master (
    flow_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vip_count int NULL,
    vip_type varchar(200) NULL,
    branch_no varchar(10) NULL
)
GO

-- The members a marketing group's conditions select, as the scheduled job last fetched them.
CREATE TABLE t_vip_marketing_group_vip (
    group_no int NOT NULL,
    card_id varchar(30) NOT NULL,
    PRIMARY KEY (group_no, card_id)
)
GO

-- Purchase sheets; trans_no 'PO' for purchase orders.
-- order_status '0': not executed yet (no goods received against it); approve_flag '1': approved.
CREATE TABLE t_pm_sheet_master (
    sheet_no varchar(20) NOT NULL PRIMARY KEY,
    trans_no varchar(10) NOT NULL,
    branch_no varchar(10) NULL,
    supcust_no varchar(20) NULL,
    order_status varchar(10) NULL,
    approve_flag char(1) NULL,
    oper_date datetime NULL,
    sheet_amt numeric(16,4) NULL
)
GO

-- Purchase sheet lines; send_qty is the gift quantity, valid_price the purchase price and
-- sub_amt the line amount.
CREATE TABLE t_pm_sheet_detail (
    flow_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    sheet_no varchar(20) NOT NULL,
    item_no varchar(20) NOT NULL,
    real_qty numeric(16,4) NULL,
    send_qty numeric(16,4) NULL,
    valid_price numeric(16,4) NULL,
    sub_amt numeric(16,4) NULL
)
GO

-- The quantity of a purchase sheet line per colour and size, for items that have them.
CREATE TABLE t_pm_sheet_barcode (
    sheet_no varchar(20) NOT NULL,
    item_no varchar(20) NOT NULL,
    color_name nvarchar(20) NOT NULL,
    size_name nvarchar(20) NOT NULL,
    real_qty numeric(16,4) NULL,
    PRIMARY KEY (sheet_no, item_no, color_name, size_name)
)
GO

-- Sheet kinds (sheet_id, e.g. 'PO') that approve under audit grants: is_open '1'.
CREATE TABLE t_sys_audit_base_set (
    sheet_id varchar(10) NOT NULL PRIMARY KEY,
    is_open char(1) NULL
)
GO

-- The start (@flag 0: 00:00:00.000) or the end (@flag 1: 23:59:59.997, the last datetime tick)
-- of @time's day; the date itself never changes.
CREATE FUNCTION dbo.fn_get_time(@time datetime, @flag int)
RETURNS datetime
AS
BEGIN
    RETURN CASE @flag WHEN 1 THEN DATEADD(ms, -3, DATEADD(day, 1, CONVERT(datetime, CONVERT(char(10), @time, 120), 120)))
                      ELSE CONVERT(datetime, CONVERT(char(10), @time, 120), 120) END
END
GO

-- A member's name or telephone number as reports show them, masked: @mode '0' is a name, shown
-- by its first character with '*' for each other one (张三丰 -> 张**; a one-character name is
-- shown as it is); @mode '1' is a telephone number, shown by its first 3 and last 4 characters
-- (13812345678 -> 138****5678; shorter numbers as they are). NULL stays NULL.
CREATE FUNCTION dbo.fn_getName_Tel_Show(@mode varchar(10), @value nvarchar(100))
RETURNS nvarchar(100)
AS
BEGIN
    RETURN CASE WHEN @mode = '0' AND LEN(@value) > 1 THEN LEFT(@value, 1) + REPLICATE('*', LEN(@value) - 1)
                WHEN @mode = '1' AND LEN(@value) > 7 THEN LEFT(@value, 3) + REPLICATE('*', LEN(@value) - 7) + RIGHT(@value, 4)
                ELSE @value END
END
GO

-- Base rows: the head office, the system operator 1001 with every right, and the default
-- settings the program reads.
INSERT INTO t_bd_branch_info (branch_no, branch_name, trade_type, branch_header, IsClose, is_sup_visible)
VALUES ('0000', N'总部', '0', '0000', '0', '1')
GO

INSERT INTO t_sys_operator (oper_id, branch_no, super_grant_flag, stock_flag, other_stock_flag)
VALUES ('1001', '0000', '1', '1', '1')
GO

INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'All')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'Sale')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'Cost')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'Gross')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'Purchase')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'Sales')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'Inventory')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'OffLine')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'DCDirect')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'allView')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'sale')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'cost')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'unLeading')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'dbIn')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'BatchModifyPriceGrant')
INSERT INTO t_sys_oper_price_grant (oper_id, grant_type) VALUES ('1001', 'InitPriceGrant')
GO

-- Formats of Excel exports.
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('date_format', 'yyyy-MM-dd')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('qty_format', '0.00')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('amount_format', '0.00')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('price_format', '0.00')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('rate_format', '0.00')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('database_version', '5.0')
-- Member functions (vafunc_19) off; members not managed by area.
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('vafunc_19', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('vip_manage_by_area', '0')
-- Stock of other branches hidden from branch logins.
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Look_Other_Stock', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('brand_one_level_6bit', '0')
-- Purchase orders: prices without tax, no repeated items, supplier first, no stock limits,
-- valid for 7 days, and the form's price prompts and price calculation off.
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('pur_tax_input', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('repeat_item_no', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('get_items_first_bySupply', '1')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Purchase_in_limit', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Pur_only_prompt', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('DySheet_in_limit', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Dy_only_prompt', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('po_valid_day', '7')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('use_main_supply', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('prompt_inprice_larger_cost', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('prompt_inprice_larger_infoin', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('auto_calc_price', '0')
-- Item attribute codes of the historical stock analysis ("1/<title>" shows one); all off.
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code1', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code2', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code3', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code4', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code5', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code6', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code7', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code8', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_code9', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_codeF', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_codeG', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_codeH', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_codeJ', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_codeM', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('item_pro_codeN', '0')
GO

-- Historical stock analysis (RptHistoricalStockAnalyAppService): fills ##RptHistoricalStockAnaly
-- with one row per branch stock row (t_im_branch_stock) of the items and branches the filters
-- let through, and returns no rows; the service pages and sums that table. The closing stock
-- (settle_qty) is the current stock less the flows and plus the net sales after @end_date, the
-- opening stock (init_qty) the closing stock less the flows and plus the net sales of the period
-- @start_date to @end_date ('yyyy-MM-dd'); the other quantities and amounts are those of the
-- period (sales from t_rm_daysum, the rest from t_im_flow; jh is purchases less returns, all_in
-- purchases and transfers in), the in and sale dates the first and last up to @end_date.
-- Stock amounts are at the item's cost price (price) and sale price; sale_per is the sales
-- against their sale-price value, profit_per the profit against the sales ('80.00%'). There
-- are no goods in transit in this schema, so onway_stock_qty stays NULL. A NULL or '' filter is
-- no filter; the operator sees the branches of his own unit, every branch when he belongs to
-- 0000, and none when unknown. @beginPosition and @endPosition are not used: the service numbers
-- and pages the rows itself. The table is global, so two reports run at once share it.
CREATE PROCEDURE pr_rpt_his_stock_analyse
    @branch_clsno nvarchar(20), @branch_no nvarchar(10), @start_date nvarchar(10), @end_date nvarchar(10),
    @item_clsno nvarchar(20), @item_brand nvarchar(20), @item_no nvarchar(20), @supcust_no nvarchar(20),
    @year_no nvarchar(10), @season_id nvarchar(10), @price_feature_id nvarchar(10), @age_id nvarchar(10),
    @build_start_date nvarchar(10), @build_end_date nvarchar(10), @oper_id nvarchar(10),
    @beginPosition nvarchar(10), @endPosition nvarchar(10),
    @pro_code1 nvarchar(20), @pro_code2 nvarchar(20), @pro_code3 nvarchar(20), @pro_code4 nvarchar(20),
    @pro_code5 nvarchar(20), @pro_code6 nvarchar(20), @pro_code7 nvarchar(20), @pro_code8 nvarchar(20),
    @pro_code9 nvarchar(20), @pro_code10 nvarchar(20), @pro_code11 nvarchar(20), @pro_code12 nvarchar(20),
    @pro_code13 nvarchar(20), @pro_code14 nvarchar(20), @pro_code15 nvarchar(20)
AS
BEGIN
    SET NOCOUNT ON
    IF OBJECT_ID('tempdb..##RptHistoricalStockAnaly') IS NOT NULL
        DROP TABLE ##RptHistoricalStockAnaly

    DECLARE @unit varchar(4)
    SELECT @unit = LEFT(branch_no, 4) FROM t_sys_operator WHERE oper_id = @oper_id

    SELECT t.*, t.init_qty * t.cost_price AS init_amt, t.init_qty * t.sale_price AS init_amt2,
        t.pi_qty - t.ro_qty AS jh_qty, t.pi_amt - t.ro_amt AS jh_amt, t.pi_qty * t.sale_price AS pi_sale_amt,
        t.pos_qty - t.pos_ret_qty AS pos_real_qty, (t.pos_qty - t.pos_ret_qty) * t.sale_price AS pos_sale_amt,
        t.pos_amt - t.pos_cost_amt AS pos_profit_amt,
        CASE WHEN t.pos_qty - t.pos_ret_qty <> 0 AND t.sale_price <> 0
            THEN CAST(CAST(t.pos_amt * 100 / ((t.pos_qty - t.pos_ret_qty) * t.sale_price) AS numeric(16,2)) AS varchar(20)) + '%' END AS sale_per,
        CASE WHEN t.pos_amt <> 0
            THEN CAST(CAST((t.pos_amt - t.pos_cost_amt) * 100 / t.pos_amt AS numeric(16,2)) AS varchar(20)) + '%' END AS profit_per,
        t.settle_qty * t.cost_price AS settle_amt, t.settle_qty * t.sale_price AS settle_amt2,
        CAST(NULL AS numeric(16,4)) AS onway_stock_qty, t.stock_qty AS all_stock_qty
    INTO ##RptHistoricalStockAnaly
    FROM (
        SELECT b.branch_clsno, s.branch_no, b.branch_name, i.item_clsno, s.item_no, i.item_name, i.item_size, i.unit_no,
            c.sup_name, i.year_no, n.season_name, ISNULL(i.price, 0) AS cost_price, ISNULL(i.sale_price, 0) AS sale_price,
            f.first_di_date, f.last_di_date, r.first_sale_date, r.last_sale_date,
            ISNULL(f.pi_qty, 0) + ISNULL(f.di_qty, 0) AS all_in_qty, f.all_in_count,
            ISNULL(s.stock_qty, 0) - ISNULL(f.later_qty, 0) + ISNULL(r.later_qty, 0) - ISNULL(f.period_qty, 0) + ISNULL(r.period_qty, 0) AS init_qty,
            ISNULL(f.di_qty, 0) AS di_qty, ISNULL(f.di_amt, 0) AS di_amt, ISNULL(f.do_qty, 0) AS do_qty, ISNULL(f.do_amt, 0) AS do_amt,
            ISNULL(f.oo_qty, 0) AS oo_qty, ISNULL(f.oo_amt, 0) AS oo_amt, ISNULL(f.pi_qty, 0) AS pi_qty, ISNULL(f.pi_amt, 0) AS pi_amt,
            ISNULL(f.ro_qty, 0) AS ro_qty, ISNULL(f.ro_amt, 0) AS ro_amt,
            ISNULL(r.pos_qty, 0) AS pos_qty, ISNULL(r.pos_ret_qty, 0) AS pos_ret_qty, ISNULL(r.pos_amt, 0) AS pos_amt,
            ISNULL(r.pos_cost_amt, 0) AS pos_cost_amt,
            ISNULL(s.stock_qty, 0) - ISNULL(f.later_qty, 0) + ISNULL(r.later_qty, 0) AS settle_qty,
            ISNULL(s.stock_qty, 0) AS stock_qty
        FROM t_im_branch_stock s
        JOIN t_bd_item_info i ON i.item_no = s.item_no
        LEFT JOIN t_bd_branch_info b ON b.branch_no = s.branch_no
        LEFT JOIN t_bd_supcust_info c ON c.supcust_no = i.main_supcust AND c.supcust_flag = 'S'
        LEFT JOIN t_bd_season_code n ON n.season_id = i.season_no
        -- Flows: quantities and amounts are positive, and RO and DO take stock out; OO
        -- adjustments carry their sign. later_qty and period_qty are the net stock changes.
        LEFT JOIN (SELECT branch_no, item_no,
                SUM(CASE WHEN d > @end_date THEN q ELSE 0 END) AS later_qty,
                SUM(CASE WHEN d BETWEEN @start_date AND @end_date THEN q ELSE 0 END) AS period_qty,
                SUM(CASE WHEN trans_no = 'PI' AND d BETWEEN @start_date AND @end_date THEN sheet_qty END) AS pi_qty,
                SUM(CASE WHEN trans_no = 'PI' AND d BETWEEN @start_date AND @end_date THEN sheet_amt END) AS pi_amt,
                SUM(CASE WHEN trans_no = 'RO' AND d BETWEEN @start_date AND @end_date THEN sheet_qty END) AS ro_qty,
                SUM(CASE WHEN trans_no = 'RO' AND d BETWEEN @start_date AND @end_date THEN sheet_amt END) AS ro_amt,
                SUM(CASE WHEN trans_no = 'DI' AND d BETWEEN @start_date AND @end_date THEN sheet_qty END) AS di_qty,
                SUM(CASE WHEN trans_no = 'DI' AND d BETWEEN @start_date AND @end_date THEN sheet_amt END) AS di_amt,
                SUM(CASE WHEN trans_no = 'DO' AND d BETWEEN @start_date AND @end_date THEN sheet_qty END) AS do_qty,
                SUM(CASE WHEN trans_no = 'DO' AND d BETWEEN @start_date AND @end_date THEN sheet_amt END) AS do_amt,
                SUM(CASE WHEN trans_no = 'OO' AND d BETWEEN @start_date AND @end_date THEN sheet_qty END) AS oo_qty,
                SUM(CASE WHEN trans_no = 'OO' AND d BETWEEN @start_date AND @end_date THEN sheet_amt END) AS oo_amt,
                COUNT(CASE WHEN trans_no IN ('PI', 'DI') AND d BETWEEN @start_date AND @end_date THEN 1 END) AS all_in_count,
                MIN(CASE WHEN trans_no IN ('PI', 'DI') AND d <= @end_date THEN d END) AS first_di_date,
                MAX(CASE WHEN trans_no IN ('PI', 'DI') AND d <= @end_date THEN d END) AS last_di_date
            FROM (SELECT branch_no, item_no, trans_no, sheet_qty, sheet_amt, CONVERT(varchar(10), oper_date, 120) AS d,
                    CASE WHEN trans_no IN ('RO', 'DO') THEN -sheet_qty ELSE sheet_qty END AS q
                FROM t_im_flow WHERE trans_no IN ('PI', 'RO', 'DI', 'DO', 'OO')) x
            GROUP BY branch_no, item_no) f ON f.branch_no = s.branch_no AND f.item_no = s.item_no
        LEFT JOIN (SELECT branch_no, item_no,
                SUM(CASE WHEN d > @end_date THEN sale_qty - ret_qty ELSE 0 END) AS later_qty,
                SUM(CASE WHEN d BETWEEN @start_date AND @end_date THEN sale_qty - ret_qty ELSE 0 END) AS period_qty,
                SUM(CASE WHEN d BETWEEN @start_date AND @end_date THEN sale_qty END) AS pos_qty,
                SUM(CASE WHEN d BETWEEN @start_date AND @end_date THEN ret_qty END) AS pos_ret_qty,
                SUM(CASE WHEN d BETWEEN @start_date AND @end_date THEN sale_amt - ret_amt END) AS pos_amt,
                SUM(CASE WHEN d BETWEEN @start_date AND @end_date THEN (sale_qty - ret_qty) * cost_price END) AS pos_cost_amt,
                MIN(CASE WHEN d <= @end_date AND sale_qty > 0 THEN d END) AS first_sale_date,
                MAX(CASE WHEN d <= @end_date AND sale_qty > 0 THEN d END) AS last_sale_date
            FROM (SELECT branch_no, item_no, sale_qty, ret_qty, sale_amt, ret_amt, cost_price, CONVERT(varchar(10), oper_date, 120) AS d
                FROM t_rm_daysum) y
            GROUP BY branch_no, item_no) r ON r.branch_no = s.branch_no AND r.item_no = s.item_no
        WHERE (@unit = '0000' OR LEFT(s.branch_no, 4) = @unit)
            AND (@branch_no IS NULL OR s.branch_no = @branch_no)
            AND (@branch_clsno IS NULL OR b.branch_clsno LIKE @branch_clsno)
            AND (@item_clsno IS NULL OR i.item_clsno LIKE @item_clsno)
            AND (@item_brand IS NULL OR i.item_brand LIKE @item_brand)
            AND (@item_no IS NULL OR s.item_no LIKE @item_no)
            AND (@supcust_no = '' OR i.main_supcust = @supcust_no)
            AND (@year_no = '' OR i.year_no = @year_no)
            AND (@season_id = '' OR i.season_no = @season_id)
            AND (@price_feature_id = '' OR i.price_feature_id = @price_feature_id)
            AND (@age_id = '' OR i.age_id = @age_id)
            AND (@build_start_date = '' OR i.build_date >= @build_start_date)
            AND (@build_end_date = '' OR i.build_date <= @build_end_date)
            AND (@pro_code1 = '' OR i.pro_code1 = @pro_code1) AND (@pro_code2 = '' OR i.pro_code2 = @pro_code2)
            AND (@pro_code3 = '' OR i.pro_code3 = @pro_code3) AND (@pro_code4 = '' OR i.pro_code4 = @pro_code4)
            AND (@pro_code5 = '' OR i.pro_code5 = @pro_code5) AND (@pro_code6 = '' OR i.pro_code6 = @pro_code6)
            AND (@pro_code7 = '' OR i.pro_code7 = @pro_code7) AND (@pro_code8 = '' OR i.pro_code8 = @pro_code8)
            AND (@pro_code9 = '' OR i.pro_code9 = @pro_code9) AND (@pro_code10 = '' OR i.pro_code10 = @pro_code10)
            AND (@pro_code11 = '' OR i.pro_code11 = @pro_code11) AND (@pro_code12 = '' OR i.pro_code12 = @pro_code12)
            AND (@pro_code13 = '' OR i.pro_code13 = @pro_code13) AND (@pro_code14 = '' OR i.pro_code14 = @pro_code14)
            AND (@pro_code15 = '' OR i.pro_code15 = @pro_code15)
    ) t
END
GO

-- Sale lines of the member sales (flow_id numbers the lines of a flow), for the item rules of
-- the rebate plans.
CREATE TABLE t_rm_saleflow (
    flow_no varchar(30) NOT NULL,
    flow_id int NOT NULL,
    item_no varchar(20) NOT NULL,
    sale_money numeric(16,4) NULL,
    PRIMARY KEY (flow_no, flow_id)
)
GO

-- Computes the rebates of a branch's pending member sales (the ones GetBranchList counts) from
-- @flow_id on, oldest first and at most @compute_count of them when that is above 0. A sale earns
-- one t_vip_rebate_sale_compute row (rebate_status '0', unpaid) per approved plan that covers it:
-- the sale's day lies within the plan's dates (or plan_limit is '1'), the branch is one of the
-- plan's branches, the member's level is one of its levels ('ALL' or a comma list). Its sale_amt
-- is the sum of the sale lines whose item is in the plan's ranges (a category prefix; every item
-- when the plan has none) and not among its excluded items, and rebate_amt is
-- sale_amt * reward_ratio / 100. The branch's rebate_break mark moves to the last sale looked at,
-- so sales that no plan covers are not listed again. @num is 1 on success.
CREATE PROCEDURE pr_vip_rebate_plan_compute
    @flow_id numeric(18,0),
    @branch_no varchar(10),
    @num int OUTPUT,
    @compute_count int
AS
BEGIN
    DECLARE @start_date datetime, @break numeric(18,0), @last numeric(18,0)
    SET @num = 0
    SELECT @start_date = oper_date FROM t_vip_rebate_system_set WHERE sys_var_id = 'sale_vip_rebate' AND branch_no = '0000'
    SELECT @break = ISNULL(flow_id, 0) FROM t_vip_rebate_system_set WHERE sys_var_id = 'rebate_break' AND branch_no = @branch_no
    SET @break = ISNULL(@break, 0)

    SELECT a.flow_id, a.flow_no, a.card_id, a.ope_date, ROW_NUMBER() OVER (ORDER BY a.flow_id) AS rn
    INTO #pending
    FROM t_rm_vip_acclist a
    WHERE a.branch_no = @branch_no AND (a.oper_type = '2' OR a.oper_type = '0')
      AND (a.oper_des = N'会员消费积分' OR a.oper_des = N'会员消费')
      AND a.ope_date >= @start_date AND a.flow_id >= @flow_id AND a.flow_id > @break
      AND NOT EXISTS (SELECT 1 FROM t_vip_rebate_sale_compute c WHERE c.flow_no = a.flow_no)
    IF @compute_count > 0
        DELETE FROM #pending WHERE rn > @compute_count
    SELECT @last = MAX(flow_id) FROM #pending

    INSERT INTO t_vip_rebate_sale_compute (flow_no, plan_no, branch_no, card_id, oper_date, sale_amt, rebate_amt, rebate_status)
    SELECT s.flow_no, p.plan_no, @branch_no, s.card_id, s.ope_date, SUM(l.sale_money), SUM(l.sale_money) * p.reward_ratio / 100, '0'
    FROM (SELECT DISTINCT flow_no, card_id, ope_date FROM #pending) s, t_rm_vip_info v, t_vip_rebate_plan_master p, t_rm_saleflow l, t_bd_item_info i
    WHERE v.card_id = s.card_id AND p.approve_flag = '1'
      AND (p.plan_limit = '1' OR s.ope_date BETWEEN p.begin_date AND p.end_date)
      AND EXISTS (SELECT 1 FROM t_vip_rebate_plan_branch b WHERE b.plan_no = p.plan_no AND b.branch_no = @branch_no)
      AND (ISNULL(p.vip_type, 'ALL') = 'ALL' OR ',' + p.vip_type + ',' LIKE '%,' + v.vip_type + ',%')
      AND l.flow_no = s.flow_no AND i.item_no = l.item_no
      AND (NOT EXISTS (SELECT 1 FROM t_vip_rebate_plan_range r WHERE r.plan_no = p.plan_no)
           OR EXISTS (SELECT 1 FROM t_vip_rebate_plan_range r WHERE r.plan_no = p.plan_no AND i.item_clsno LIKE r.code_no + '%'))
      AND NOT EXISTS (SELECT 1 FROM t_vip_rebate_plan_exclude x WHERE x.plan_no = p.plan_no AND x.item_no = l.item_no)
    GROUP BY s.flow_no, p.plan_no, s.card_id, s.ope_date, p.reward_ratio

    IF @last IS NOT NULL
    BEGIN
        IF EXISTS (SELECT 1 FROM t_vip_rebate_system_set WHERE sys_var_id = 'rebate_break' AND branch_no = @branch_no)
            UPDATE t_vip_rebate_system_set SET flow_id = @last, oper_date = GETDATE() WHERE sys_var_id = 'rebate_break' AND branch_no = @branch_no
        ELSE
            INSERT INTO t_vip_rebate_system_set (sys_var_id, branch_no, oper_date, flow_id) VALUES ('rebate_break', @branch_no, GETDATE(), @last)
    END
    DROP TABLE #pending
    SET @num = 1
END
GO

-- Pays out the unpaid rebates (rebate_status '0') of a branch: at most @rebate_count members
-- (by card_id) when that is above 0, else all of them. Each member's rebate_balance is credited
-- with the sum of the member's unpaid rebates, which become paid ('1') by @inoper_id now.
-- @num is 1 on success.
CREATE PROCEDURE pr_vip_rebate_plan_save
    @branch_no varchar(10),
    @inoper_id varchar(10),
    @num int OUTPUT,
    @rebate_count int
AS
BEGIN
    SET @num = 0
    SELECT card_id, SUM(rebate_amt) AS rebate_amt, ROW_NUMBER() OVER (ORDER BY card_id) AS rn
    INTO #paid
    FROM t_vip_rebate_sale_compute
    WHERE branch_no = @branch_no AND rebate_status = '0'
    GROUP BY card_id
    IF @rebate_count > 0
        DELETE FROM #paid WHERE rn > @rebate_count
    UPDATE t_rm_vip_info SET rebate_balance = ISNULL(rebate_balance, 0) + #paid.rebate_amt
    FROM #paid WHERE t_rm_vip_info.card_id = #paid.card_id
    UPDATE t_vip_rebate_sale_compute SET rebate_status = '1', rebate_oper = @inoper_id, rebate_date = GETDATE()
    WHERE branch_no = @branch_no AND rebate_status = '0' AND card_id IN (SELECT card_id FROM #paid)
    DROP TABLE #paid
    SET @num = 1
END
GO

-- The members a marketing group's conditions select (its vip_type and branch_no), as card_id and
-- vip_name. The scheduled job calls it in the head office's context ('0000', no area login,
-- operator 1001, no salesman), which sees every member, so the context parameters narrow
-- nothing here; @flag '1' asks for the member rows.
CREATE PROCEDURE pr_vip_marketing_group_vip_fetch
    @group_no int,
    @login_branch_no varchar(10),
    @is_area_login varchar(1),
    @is_vip_manage_by_area varchar(1),
    @current_branch_trade_type varchar(1),
    @is_vip_only varchar(1),
    @sale_flag varchar(1),
    @sale_id varchar(10),
    @oper_id varchar(10),
    @flag varchar(1)
AS
BEGIN
    SELECT v.card_id, v.vip_name
    FROM t_rm_vip_info v, t_vip_marketing_group_master g
    WHERE g.flow_id = @group_no
      AND (ISNULL(g.vip_type, 'ALL') = 'ALL' OR ',' + g.vip_type + ',' LIKE '%,' + v.vip_type + ',%')
      AND (ISNULL(g.branch_no, '') = '' OR v.branch_no LIKE g.branch_no + '%')
    ORDER BY v.card_id
END
GO

-- The POS (PosServiceBll). Item classes.
CREATE TABLE t_bd_item_cls (
    item_clsno varchar(20) NOT NULL PRIMARY KEY,
    item_clsname nvarchar(50) NULL
)
GO

-- Codes by type_no: 'PP' brand, 'CZ' material, 'LL' lining, 'YSZ' colour group, 'YS' colour,
-- 'CMZ' size group, 'CM' size; a colour's or size's parent_id is its group.
CREATE TABLE t_bd_base_code (
    type_no varchar(10) NOT NULL,
    code_id varchar(20) NOT NULL,
    code_name nvarchar(50) NULL,
    parent_id varchar(20) NULL,
    PRIMARY KEY (type_no, code_id)
)
GO

-- Counters of suppliers; status '0' open, '1' closed.
CREATE TABLE t_bd_counter (
    counter_no varchar(20) NOT NULL PRIMARY KEY,
    counter_name nvarchar(50) NULL,
    supcust_no varchar(20) NULL,
    counter_type varchar(10) NULL,
    status char(1) NULL
)
GO

-- Payment ways; pay_flag '1' stored value, '2' points; acc_flag '1' when they earn points.
CREATE TABLE t_bd_payment_info (
    pay_way varchar(10) NOT NULL PRIMARY KEY,
    pay_name nvarchar(50) NULL,
    pay_flag char(1) NULL,
    acc_flag char(1) NULL
)
GO

-- Discount levels of a member type by points: from acc_num points on, discount.
CREATE TABLE t_rm_vip_type_discount (
    type_id varchar(10) NOT NULL,
    acc_num numeric(16,4) NOT NULL,
    discount numeric(16,4) NOT NULL,
    PRIMARY KEY (type_id, acc_num)
)
GO

-- Member prices of items per member type.
CREATE TABLE t_rm_vip_type_item (
    type_id varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    vip_price numeric(16,4) NULL,
    PRIMARY KEY (type_id, item_no)
)
GO

-- Recharge bonus rules: from a recharge of min_amt on, in force from begin_date to end_date
-- (NULL: open), for branches beginning with branch_no and member type vip_type (empty: all).
-- A rule gives send_amt of stored value, send_cnt uses and points: send_acc, or with acc_type
-- '1' send_acc per unit recharged.
CREATE TABLE t_rm_vip_recharge_rule (
    rule_no varchar(20) NOT NULL PRIMARY KEY,
    branch_no varchar(10) NULL,
    vip_type varchar(10) NULL,
    begin_date datetime NULL,
    end_date datetime NULL,
    min_amt numeric(16,4) NOT NULL,
    send_amt numeric(16,4) NOT NULL,
    send_acc numeric(16,4) NOT NULL,
    acc_type char(1) NULL,
    send_cnt numeric(16,4) NOT NULL
)
GO

-- Operator roles; area_flag '1' for an area role. A role's granted functions.
CREATE TABLE t_sys_role (
    role_id varchar(10) NOT NULL PRIMARY KEY,
    role_name nvarchar(50) NULL,
    area_flag char(1) NULL
)
GO

CREATE TABLE t_sys_role_grant (
    role_id varchar(10) NOT NULL,
    func_id varchar(30) NOT NULL,
    PRIMARY KEY (role_id, func_id)
)
GO
