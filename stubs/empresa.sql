-- Stand-in for the Primavera ERP v10 (not the ERP): the company database, in PostgreSQL, with the ERP's
-- tables that the plug-in and the stand-in use, in schema dbo. No CDU_ field: opening the company adds them.
Create Schema dbo;
Do $$ Begin Execute 'Alter Database ' || quote_ident(current_database()) || ' Set search_path = dbo, public'; End $$;
Set search_path = dbo, public;

Create Table DocumentosVenda (Documento varchar(5) Primary Key, Descricao varchar(50));
Create Table CabecDoc (Id uuid Primary Key, Filial varchar(3) Not Null Default '000', TipoDoc varchar(5), Serie varchar(5),
    NumDoc int, Data timestamp, TotalDocumento numeric(28, 2), IdCabecMovCbl uuid);
Create Table CabecMovCBL (Id uuid Primary Key, Ano int, Modulo varchar(1), Diario varchar(5), NumDiario int, IdDocOrigem uuid);
Create Table Movimentos (IdCabec uuid, Linha int, Conta varchar(20), Iva varchar(5), Moeda varchar(3), ContaOrigem varchar(20),
    Descricao varchar(100), Natureza varchar(1), TipoLinha varchar(1), Lote int, Valor numeric(28, 2), ValorOrigem numeric(28, 2),
    ValorAlt numeric(28, 2), Cambio float8, CambioOrigem float8, CambioMAlt float8, Primary Key (IdCabec, Linha));
Create Table MovimentosCentros (IdCabec uuid, Linha int, Centro varchar(20), ContaOrigem varchar(20), Descricao varchar(100),
    Natureza varchar(1), TipoLinha varchar(1), Lote int, Valor numeric(28, 2), ValorOrigem numeric(28, 2), ValorAlt numeric(28, 2),
    Cambio float8, CambioOrigem float8, CambioMAlt float8, Primary Key (IdCabec, Linha));
-- ContaRep: o centro de custo associado à conta
Create Table PlanoContas (Ano int, Conta varchar(20), Descricao varchar(100), ContaRep varchar(20), Primary Key (Ano, Conta));
Create Table PlanoCentros (Ano int, Centro varchar(20), Descricao varchar(100), Primary Key (Ano, Centro));
Create Table StdCamposVar (Tabela varchar(100), Campo varchar(100), Descricao varchar(100), Texto varchar(100), Visivel boolean, Ordem int);

-- As funções de SQL Server que o SQL do plug-in chama
Create Function iif(boolean, anyelement, anyelement) Returns anyelement Language sql Immutable
    As 'Select Case When $1 Then $2 Else $3 End';
Create Function col_length(text, text) Returns int Language sql Stable
    As 'Select attlen::int From pg_attribute Where attrelid = to_regclass($1) And attname = lower($2) And Not attisdropped';
