-- The old-ledger catalog (eshop5_old): the archived flows and base data that the SQS reports
-- read through the v_report_* and v_rpt_* views. Its connection comes from the prodid_* settings
-- of the main catalog. The flows keep the names as they were at the time of the sale, so each
-- view reads one table. Amounts and quantities are numeric(16,4).

-- Branches (v_rpt_branch).
CREATE TABLE t_bd_branch_info (
    branch_no varchar(10) NOT NULL PRIMARY KEY,
    branch_name nvarchar(50) NULL,
    trade_type varchar(1) NULL,
    branch_man nvarchar(20) NULL,
    branch_tel varchar(30) NULL
)
GO

-- Operators (v_rpt_oper).
CREATE TABLE t_sys_operator (
    oper_id varchar(10) NOT NULL PRIMARY KEY,
    oper_name nvarchar(20) NULL
)
GO

-- Pay ways (v_rpt_payway).
CREATE TABLE t_bd_payment_info (
    pay_way varchar(10) NOT NULL PRIMARY KEY,
    pay_name nvarchar(20) NULL,
    pay_memo nvarchar(50) NULL,
    rate numeric(16,4) NULL
)
GO

-- Item classes and their parents (v_rpt_item_clsno).
CREATE TABLE t_bd_item_cls (
    item_clsno varchar(10) NOT NULL PRIMARY KEY,
    item_clsname nvarchar(50) NULL,
    cls_parent varchar(10) NULL
)
GO

-- Item brands and their parents (v_rpt_item_brand).
CREATE TABLE t_bd_item_brand (
    item_brand varchar(10) NOT NULL PRIMARY KEY,
    item_brandname nvarchar(50) NULL,
    brand_parent varchar(10) NULL
)
GO

-- Sale flow, one row per item of a sale (v_report_saleflow); rows with a member card are the
-- member sales (v_report_vipsale).
CREATE TABLE t_rm_saleflow (
    branch_no varchar(10) NOT NULL,
    branch_name nvarchar(50) NULL,
    flow_no varchar(30) NOT NULL,
    oper_date datetime NOT NULL,
    item_no varchar(20) NOT NULL,
    item_subno varchar(30) NULL,
    item_name nvarchar(100) NULL,
    item_clsno varchar(10) NULL,
    item_clsname nvarchar(50) NULL,
    item_brand varchar(10) NULL,
    brand_name nvarchar(50) NULL,
    item_size nvarchar(30) NULL,
    sell_way varchar(1) NULL,
    sale_qnty numeric(16,4) NULL,
    sale_money numeric(16,4) NULL,
    source_money numeric(16,4) NULL,
    discount_money numeric(16,4) NULL,
    discount_rate numeric(16,4) NULL,
    sale_price numeric(16,4) NULL,
    source_price numeric(16,4) NULL,
    oper_id varchar(10) NULL,
    oper_name nvarchar(20) NULL,
    sale_man varchar(10) NULL,
    sale_name nvarchar(20) NULL,
    card_no varchar(30) NULL,
    card_id varchar(30) NULL,
    vip_name nvarchar(50) NULL,
    mobile varchar(20) NULL
)
GO

-- Pay flow, one row per payment of a sale (v_report_payflow).
CREATE TABLE t_rm_payflow (
    branch_no varchar(10) NOT NULL,
    branch_name nvarchar(50) NULL,
    flow_no varchar(30) NOT NULL,
    oper_date datetime NOT NULL,
    sell_way varchar(1) NULL,
    sale_amount numeric(16,4) NULL,
    pay_way varchar(10) NULL,
    pay_amount numeric(16,4) NULL,
    card_no varchar(30) NULL,
    card_id varchar(30) NULL,
    vip_no varchar(30) NULL,
    vip_name nvarchar(50) NULL,
    oper_id varchar(10) NULL,
    oper_name nvarchar(20) NULL,
    sale_man varchar(10) NULL,
    sale_name nvarchar(20) NULL,
    voucher_no varchar(30) NULL
)
GO

-- Stock flow, one row per item of a stock sheet (v_report_imflow).
CREATE TABLE t_im_flow (
    branch_no varchar(10) NOT NULL,
    branch_name nvarchar(50) NULL,
    item_no varchar(20) NOT NULL,
    item_subno varchar(30) NULL,
    item_name nvarchar(100) NULL,
    trans_name nvarchar(20) NULL,
    oper_date datetime NULL,
    in_qty numeric(16,4) NULL,
    in_price numeric(16,4) NULL,
    in_amt numeric(16,4) NULL,
    in_cost_amt numeric(16,4) NULL,
    in_tax_amt numeric(16,4) NULL,
    purchase_tax numeric(16,4) NULL,
    purchase_tax_amt numeric(16,4) NULL,
    out_qty numeric(16,4) NULL,
    out_price numeric(16,4) NULL,
    out_amt numeric(16,4) NULL,
    out_cost_amt numeric(16,4) NULL,
    sale_tax numeric(16,4) NULL,
    out_tax_amt numeric(16,4) NULL,
    in_amt_sale_price numeric(16,4) NULL,
    differ_amt numeric(16,4) NULL,
    sheet_no varchar(30) NULL
)
GO

CREATE VIEW v_rpt_branch AS
SELECT branch_no, branch_name, trade_type, branch_man, branch_tel FROM t_bd_branch_info
GO

CREATE VIEW v_rpt_oper AS
SELECT oper_id, oper_name FROM t_sys_operator
GO

CREATE VIEW v_rpt_payway AS
SELECT pay_way, pay_name, pay_memo, rate FROM t_bd_payment_info
GO

CREATE VIEW v_rpt_item_clsno AS
SELECT item_clsno, item_clsname, cls_parent FROM t_bd_item_cls
GO

CREATE VIEW v_rpt_item_brand AS
SELECT item_brand, item_brandname, brand_parent FROM t_bd_item_brand
GO

CREATE VIEW v_report_saleflow AS
SELECT branch_no, branch_name, flow_no, oper_date, item_no, item_name, item_subno, item_clsno,
    item_clsname, item_brand, brand_name, item_size, sell_way, sale_qnty, sale_money,
    source_money, discount_money, discount_rate, sale_price, source_price, oper_id, oper_name,
    sale_man, sale_name, card_no, card_id, vip_name
FROM t_rm_saleflow
GO

CREATE VIEW v_report_vipsale AS
SELECT branch_no, branch_name, flow_no, oper_date, item_clsno, item_no, item_name, source_price,
    sale_price, sale_qnty, sale_money, oper_id, sale_man, card_id, vip_name, mobile
FROM t_rm_saleflow
WHERE card_id IS NOT NULL
GO

CREATE VIEW v_report_payflow AS
SELECT branch_no, branch_name, flow_no, oper_date, sell_way, sale_amount, pay_way, pay_amount,
    card_no, card_id, vip_no, vip_name, oper_id, oper_name, sale_man, sale_name, voucher_no
FROM t_rm_payflow
GO

CREATE VIEW v_report_imflow AS
SELECT branch_no, branch_name, item_no, item_subno, item_name, trans_name, oper_date, in_qty,
    in_price, in_amt, in_cost_amt, in_tax_amt, purchase_tax, purchase_tax_amt, out_qty,
    out_price, out_amt, out_cost_amt, sale_tax, out_tax_amt, in_amt_sale_price, differ_amt,
    sheet_no
FROM t_im_flow
GO
