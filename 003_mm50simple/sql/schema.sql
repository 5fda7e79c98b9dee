-- The tables and the view that the library reads. The per-group tables (mm40_dNNN_...) are made
-- for each group, not here.
create table mm40_団体 (
    団体番号 int not null primary key,
    団体_名称 nvarchar(100) not null,
    団体_説明 nvarchar(400),
    団体_保険者番号 nvarchar(8),
    団体_保健指導機関番号 nvarchar(10),
    団体_個人識別キー nvarchar(200),
    団体_選択中 int
)
GO
create view mm50_団体_v as
select 団体番号 as 団体_ID, 団体_名称, 団体_説明, 団体_保険者番号, 団体_保健指導機関番号, 団体_個人識別キー, 団体_選択中
from mm40_団体
GO
create table mm50_ログ (
    種別 nvarchar(50),
    ログ nvarchar(4000),
    機能名称 nvarchar(100),
    その他 nvarchar(4000)
)
GO
