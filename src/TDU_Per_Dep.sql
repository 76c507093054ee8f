-- Tabela de utilizador TDU_Per_Dep: a repartição de cada documento de venda pelos centros de custo
-- (principal, repartição) e a parte fee share. SQL Server e PostgreSQL.
Create Table TDU_Per_Dep (
    CDU_Filial varchar(3) Not Null Default '000',
    CDU_Mod varchar(1) Not Null Default 'V',
    CDU_TipoDoc varchar(5) Not Null,
    CDU_Serie varchar(5) Not Null,
    CDU_NumDoc int Not Null,
    CDU_Per numeric(18, 2) Not Null Default 0,
    CDU_Cen_Cus varchar(20),
    CDU_Valor_Cen_Cus numeric(28, 2) Not Null Default 0,
    CDU_Conta_Interna varchar(20),
    CDU_Valor_Interna numeric(28, 2) Not Null Default 0,
    CDU_Conta_Externa varchar(20),
    CDU_Valor_Externa numeric(28, 2) Not Null Default 0
);
