-- The main catalog (eshop5): the tables the application and its lower layers read and write,
-- and the product's own base rows. Procedures and functions come with the issues whose jobs
-- call them. Amounts and quantities are numeric(16,4).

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
    other_stock_flag char(1) NULL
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
    build_date varchar(10) NULL
)
GO

CREATE TABLE t_bd_season_code (
    season_id varchar(10) NOT NULL PRIMARY KEY,
    season_name nvarchar(50) NULL
)
GO

-- Branch prices; sale_flag is the sale state '0' to '3'.
CREATE TABLE t_pc_branch_price (
    branch_no varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    sale_flag char(1) NULL,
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

-- Goods movements; trans_no 'PI' purchase in, 'RO' purchase return.
CREATE TABLE t_im_flow (
    branch_no varchar(10) NOT NULL,
    item_no varchar(20) NOT NULL,
    supcust_no varchar(20) NULL,
    oper_date datetime NOT NULL,
    trans_no varchar(10) NOT NULL,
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

-- Members. No rebate_amt or sale_amt, as above.
CREATE TABLE t_rm_vip_info (
    card_id varchar(30) NOT NULL PRIMARY KEY,
    vip_name nvarchar(50) NULL
)
GO

-- Member levels.
CREATE TABLE t_rm_vip_type (
    type_id varchar(10) NOT NULL PRIMARY KEY,
    type_name nvarchar(50) NULL,
    saving_flag char(1) NULL,
    memo nvarchar(200) NULL,
    branch_clsno varchar(20) NULL
)
GO

-- Member account movements; oper_type '0' and '2' are sales.
CREATE TABLE t_rm_vip_acclist (
    flow_id numeric(18,0) IDENTITY(1,1) NOT NULL PRIMARY KEY,
    branch_no varchar(10) NULL,
    flow_no varchar(30) NULL,
    oper_type char(1) NULL,
    ope_date datetime NULL,
    oper_des nvarchar(50) NULL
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

-- Computed rebates per sale and plan; rebate_status '0' unpaid, '1' paid.
CREATE TABLE t_vip_rebate_sale_compute (
    flow_no varchar(30) NOT NULL,
    plan_no varchar(20) NOT NULL,
    branch_no varchar(10) NULL,
    card_id varchar(30) NULL,
    oper_date datetime NULL,
    sale_amt numeric(16,4) NULL,
    rebate_amt numeric(16,4) NULL,
    rebate_status char(1) NULL,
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

-- Member marketing groups.
CREATE TABLE t_vip_marketing_group_master (
    flow_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    vip_count int NULL
)
GO

-- The members a marketing group's conditions select, as the scheduled job last fetched them.
CREATE TABLE t_vip_marketing_group_vip (
    group_no int NOT NULL,
    card_id varchar(20) NOT NULL,
    PRIMARY KEY (group_no, card_id)
)
GO

-- Purchase sheets; trans_no 'PO' for purchase orders.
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

-- Purchase sheet lines; send_qty is the gift quantity.
CREATE TABLE t_pm_sheet_detail (
    flow_id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
    sheet_no varchar(20) NOT NULL,
    item_no varchar(20) NOT NULL,
    real_qty numeric(16,4) NULL,
    send_qty numeric(16,4) NULL
)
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
-- Purchase orders: prices without tax, no repeated items, supplier first, no stock limits.
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('pur_tax_input', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('repeat_item_no', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('get_items_first_bySupply', '1')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Purchase_in_limit', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Pur_only_prompt', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('DySheet_in_limit', '0')
INSERT INTO t_sys_system (sys_var_id, sys_var_value) VALUES ('Dy_only_prompt', '0')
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
