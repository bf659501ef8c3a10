/*
 * Keeps the T-SQL text of ALTER PROCEDURE statements as raw string constants for a void outbox and
 * for order payments with their payload log. Void lines are keyed by the lowercase hex SHA-256 of
 * cve|ptr|cta|plu|horcanc. The two enqueue procedures refresh keyed rows not yet in status 1 and
 * add new ones. Pick moves status-0 rows whose retry time is null or past to status 3 and returns
 * them, and marksent or markfailed then set status 1 or 2. The batch enqueue takes up to @maxrows
 * rows flagged 'V', oldest horcanc first, skipping locked source rows, and reports the count it
 * inserted in @inserted.
 */
namespace GalsaTo.Classes;

/// <summary>
/// Cuerpos de los stored procedures actualizados para ALTER.
/// </summary>
public static class SqlBodies
{
    // ==========================================================
    // 1. dbo.pdvcdxvoidoutbox_enqueue_from_pdvcdx
    // ==========================================================
    public const string AlterPdvCdxVoidOutboxEnqueueFromPdvCdx = """
ALTER PROCEDURE dbo.pdvcdxvoidoutbox_enqueue_from_pdvcdx
    @maxrows  INT = 500,
    @inserted INT OUTPUT
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @src TABLE
    (
        pdvcdx_cve INT NULL,
        pdvcdx_ptr INT NULL,
        pdvcdx_cta NVARCHAR(50) NULL,
        pdvcdx_can DECIMAL(18,4) NULL,
        pdvcdx_uni DECIMAL(18,4) NULL,
        pdvcdx_sub DECIMAL(18,4) NULL,
        pdvcdx_vod NVARCHAR(2) NULL,
        pdvcdx_gtecanc NVARCHAR(50) NULL,
        pdvcdx_ord NVARCHAR(50) NULL,
        pdvcdx_horcanc NVARCHAR(50) NULL,
        pdvcdx_plu NVARCHAR(50) NULL,
        pdvcdx_iva DECIMAL(18,4) NULL,
        pdvcdx_mca NVARCHAR(50) NULL,
        pdvcdx_mca_des NVARCHAR(255) NULL,
        pdvcdx_noml NVARCHAR(255) NULL,
        pdvcdx_ordname NVARCHAR(255) NULL,
        pdvcdx_gtecancname NVARCHAR(255) NULL,
        keyhash CHAR(64) NOT NULL
    );

    INSERT INTO @src
    (
        pdvcdx_cve, pdvcdx_ptr, pdvcdx_cta,
        pdvcdx_can, pdvcdx_uni, pdvcdx_sub,
        pdvcdx_vod, pdvcdx_gtecanc, pdvcdx_ord, pdvcdx_horcanc,
        pdvcdx_plu, pdvcdx_iva, pdvcdx_mca, pdvcdx_mca_des,
        pdvcdx_noml, pdvcdx_ordname, pdvcdx_gtecancname, keyhash
    )
    SELECT TOP (@maxrows)
        pdvcdx_cve, pdvcdx_ptr, pdvcdx_cta,
        pdvcdx_can, pdvcdx_uni, pdvcdx_sub,
        pdvcdx_vod, pdvcdx_gtecanc, pdvcdx_ord, pdvcdx_horcanc,
        pdvcdx_plu, pdvcdx_iva, pdvcdx_mca,
        RTRIM(CAST(mca.pdvmca_des AS NVARCHAR(255))) AS pdvcdx_mca_des,
        pdvcdx_noml,
        RTRIM(CAST(ord.PdvEmp_NomL AS NVARCHAR(255))) AS pdvcdx_ordname,
        RTRIM(CAST(gtecanc.PdvEmp_NomL AS NVARCHAR(255))) AS pdvcdx_gtecancname,
        LOWER(CONVERT(VARCHAR(64), HASHBYTES('SHA2_256',
            ISNULL(CONVERT(NVARCHAR(50), pdvcdx_cve),'') + '|' +
            ISNULL(CONVERT(NVARCHAR(50), pdvcdx_ptr),'') + '|' +
            ISNULL(pdvcdx_cta,'') + '|' +
            ISNULL(pdvcdx_plu,'') + '|' +
            ISNULL(pdvcdx_horcanc,'')
        ), 2)) AS keyhash
    FROM dbo.pdvcdx WITH (READPAST)   -- o el sinónimo que apunta a BDPdv
    LEFT JOIN dbo.pdvmca AS mca ON mca.pdvmca_cve = pdvcdx_mca
    LEFT JOIN dbo.pdvemp AS ord ON ord.PdvEmp_Cve = pdvcdx_ord
    LEFT JOIN dbo.pdvemp AS gtecanc ON gtecanc.PdvEmp_Cve = pdvcdx_gtecanc
    WHERE pdvcdx_vod = 'V'
      AND NOT EXISTS (
          SELECT 1 FROM dbo.pdvcdxvoidoutbox AS ob
          WHERE ob.keyhash = LOWER(CONVERT(VARCHAR(64), HASHBYTES('SHA2_256',
              ISNULL(CONVERT(NVARCHAR(50), pdvcdx_cve),'') + '|' +
              ISNULL(CONVERT(NVARCHAR(50), pdvcdx_ptr),'') + '|' +
              ISNULL(pdvcdx_cta,'') + '|' +
              ISNULL(pdvcdx_plu,'') + '|' +
              ISNULL(pdvcdx_horcanc,'')
          ), 2))
      )
    ORDER BY pdvcdx_horcanc;

    UPDATE o
       SET o.pdvcdxcve = s.pdvcdx_cve,
           o.pdvcdxptr = s.pdvcdx_ptr,
           o.pdvcdxcta = s.pdvcdx_cta,
           o.pdvcdxcan = s.pdvcdx_can,
           o.pdvcdxuni = s.pdvcdx_uni,
           o.pdvcdxsub = s.pdvcdx_sub,
           o.pdvcdxvod = s.pdvcdx_vod,
           o.pdvcdxgtecanc = s.pdvcdx_gtecanc,
           o.pdvcdxord = s.pdvcdx_ord,
           o.pdvcdxhorcanc = s.pdvcdx_horcanc,
           o.pdvcdxplu = s.pdvcdx_plu,
           o.pdvcdxiva = s.pdvcdx_iva,
           o.pdvcdxmca = s.pdvcdx_mca,
           o.pdvcdxmcades = s.pdvcdx_mca_des,
           o.pdvcdxnoml = s.pdvcdx_noml,
           o.pdvcdxordname = s.pdvcdx_ordname,
           o.pdvcdxgtecancname = s.pdvcdx_gtecancname
    FROM dbo.pdvcdxvoidoutbox AS o
    INNER JOIN @src AS s ON s.keyhash = o.keyhash
    WHERE o.outboxstatus <> 1;

    INSERT INTO dbo.pdvcdxvoidoutbox
    (
        keyhash,
        pdvcdxcve, pdvcdxptr, pdvcdxcta,
        pdvcdxcan, pdvcdxuni, pdvcdxsub,
        pdvcdxvod, pdvcdxgtecanc, pdvcdxord, pdvcdxhorcanc,
        pdvcdxplu, pdvcdxiva, pdvcdxmca, pdvcdxmcades, pdvcdxnoml,
        pdvcdxordname, pdvcdxgtecancname
    )
    SELECT
        s.keyhash,
        s.pdvcdx_cve, s.pdvcdx_ptr, s.pdvcdx_cta,
        s.pdvcdx_can, s.pdvcdx_uni, s.pdvcdx_sub,
        s.pdvcdx_vod, s.pdvcdx_gtecanc, s.pdvcdx_ord, s.pdvcdx_horcanc,
        s.pdvcdx_plu, s.pdvcdx_iva, s.pdvcdx_mca, s.pdvcdx_mca_des, s.pdvcdx_noml,
        s.pdvcdx_ordname, s.pdvcdx_gtecancname
    FROM @src AS s
    WHERE NOT EXISTS (SELECT 1 FROM dbo.pdvcdxvoidoutbox o WHERE o.keyhash = s.keyhash);

    SET @inserted = @@ROWCOUNT;  -- 👈 cuenta filas realmente insertadas (excluye duplicados)
END
""";

    public const string AlterPdvOrderPaymentsUpsert = """
alter procedure dbo.pdvorderpayments_upsert
(
    @pointer                       int               ,
    @folio                         int               = null,
    @salesdate                     date              ,
    @order                         nvarchar(64)      ,
    @terminal                      nvarchar(8)       = '01',
    @cashier                       nvarchar(64)      = null,
    @paymentmethodplu              nvarchar(64)      ,
    @amount                        decimal(18,2)     ,
    @tipamount                     decimal(18,2)     = 0,
    @currency                      char(3)           = 'mxn',
    @ispartialpayment              bit               = 0,
    @externalpaymenttransactionid  nvarchar(128)     ,
    @gateway                       nvarchar(32)      ,
    @gatewayreceipt                nvarchar(1024)    = null,
    @gatewaysignature              nvarchar(256)     = null,
    @gatewaymetadatajson           nvarchar(max)     = null,
    @isproduction                  bit               = 0
)
as
begin
    set nocount on;

    if exists (
        select 1
        from dbo.pdvorderpayments
        where gateway = @gateway
          and externalpaymenttransactionid = @externalpaymenttransactionid
          and isproduction = @isproduction
    )
    begin
        select top (1)
            paymentid, pointer, folio, salesdate, [order], terminal, cashier, paymentmethodplu,
            amount, tipamount, currency, ispartialpayment,
            externalpaymenttransactionid, gateway, gatewayreceipt, gatewaysignature, gatewaymetadatajson,
            operationutc, totalamount, isproduction
        from dbo.pdvorderpayments
        where gateway = @gateway
          and externalpaymenttransactionid = @externalpaymenttransactionid
          and isproduction = @isproduction
        order by paymentid desc;
        return;
    end

    begin try
        insert into dbo.pdvorderpayments
        (
            pointer, folio, salesdate, [order], terminal, cashier, paymentmethodplu,
            amount, tipamount, currency, ispartialpayment,
            externalpaymenttransactionid, gateway, gatewayreceipt, gatewaysignature, gatewaymetadatajson,
            isproduction
        )
        values
        (
            @pointer, @folio, @salesdate, @order, @terminal, @cashier, @paymentmethodplu,
            @amount, @tipamount, @currency, @ispartialpayment,
            @externalpaymenttransactionid, @gateway, @gatewayreceipt, @gatewaysignature, @gatewaymetadatajson,
            @isproduction
        );
    end try
    begin catch
        if error_number() in (2601, 2627)
        begin
            select top (1)
                paymentid, pointer, folio, salesdate, [order], terminal, cashier, paymentmethodplu,
                amount, tipamount, currency, ispartialpayment,
                externalpaymenttransactionid, gateway, gatewayreceipt, gatewaysignature, gatewaymetadatajson,
                operationutc, totalamount, isproduction
            from dbo.pdvorderpayments
            where (gateway = @gateway and externalpaymenttransactionid = @externalpaymenttransactionid and isproduction = @isproduction)
               or (@folio is not null and folio = @folio and salesdate = @salesdate and isproduction = @isproduction)
            order by paymentid desc;
            return;
        end
        else
        begin
            throw;
        end
    end catch;

    select top (1)
        paymentid, pointer, folio, salesdate, [order], terminal, cashier, paymentmethodplu,
        amount, tipamount, currency, ispartialpayment,
        externalpaymenttransactionid, gateway, gatewayreceipt, gatewaysignature, gatewaymetadatajson,
        operationutc, totalamount, isproduction
    from dbo.pdvorderpayments
    where gateway = @gateway
      and externalpaymenttransactionid = @externalpaymenttransactionid
      and isproduction = @isproduction
    order by paymentid desc;
end
""";

    /// <summary>
    /// Logs a raw gateway payload once per gateway, transaction id, isproduction and content. The
    /// hash is SHA-256 of the payload converted to varbinary, so for nvarchar text it covers the
    /// UTF-16 bytes, and any change in whitespace or field order gives a new row. A repeated
    /// payload returns the newest existing row without inserting. A new one is inserted and read
    /// back by scope_identity(), which yields the id created in this scope rather than one from a
    /// trigger or another session. A null payload hashes to null, so the duplicate check never
    /// matches it.
    /// </summary>
    public const string AlterPdvOrderPaymentPayloadsLog = """
alter procedure dbo.pdvorderpaymentpayloads_log
(
    @gateway nvarchar(32),
    @externalpaymenttransactionid nvarchar(128),
    @direction nvarchar(16),
    @event nvarchar(64) = null,
    @payload nvarchar(max),
    @paymentid bigint = null,
    @isproduction bit = 0
)
as
begin
    set nocount on;

    declare @hash varbinary(32) = hashbytes('sha2_256', convert(varbinary(max), @payload));

    if exists (
        select 1
        from dbo.pdvorderpaymentpayloads
        where gateway = @gateway
          and externalpaymenttransactionid = @externalpaymenttransactionid
          and isproduction = @isproduction
          and payloadhash = @hash
    )
    begin
        select top (1)
            payloadid, paymentid, gateway, externalpaymenttransactionid,
            direction, event, operationutc, payload, payloadhash, payloadbytes, isproduction
        from dbo.pdvorderpaymentpayloads
        where gateway = @gateway
          and externalpaymenttransactionid = @externalpaymenttransactionid
          and isproduction = @isproduction
          and payloadhash = @hash
        order by payloadid desc;
        return;
    end

    insert into dbo.pdvorderpaymentpayloads
    (
        paymentid, gateway, externalpaymenttransactionid,
        direction, event, payload, payloadhash, isproduction
    )
    values
    (
        @paymentid, @gateway, @externalpaymenttransactionid,
        @direction, @event, @payload, @hash, @isproduction
    );

    select
        payloadid, paymentid, gateway, externalpaymenttransactionid,
        direction, event, operationutc, payload, payloadhash, payloadbytes, isproduction
    from dbo.pdvorderpaymentpayloads
    where payloadid = scope_identity();
end
""";

    public const string AlterPdvOrderPaymentPayloadsLinkPayment = """
alter procedure dbo.pdvorderpaymentpayloads_link_payment
(
    @gateway nvarchar(32),
    @externalpaymenttransactionid nvarchar(128),
    @paymentid bigint,
    @isproduction bit = 0
)
as
begin
    set nocount on;

    update dbo.pdvorderpaymentpayloads
    set paymentid = @paymentid
    where gateway = @gateway
      and externalpaymenttransactionid = @externalpaymenttransactionid
      and isproduction = @isproduction
      and paymentid is null;

    select
        payloadid, paymentid, gateway, externalpaymenttransactionid,
        direction, event, operationutc, payload, payloadhash, payloadbytes, isproduction
    from dbo.pdvorderpaymentpayloads
    where gateway = @gateway
      and externalpaymenttransactionid = @externalpaymenttransactionid
      and isproduction = @isproduction
    order by operationutc;
end
""";

    /// <summary>
    /// Enqueues one void line with the same key as the batch procedure; both build the text as
    /// nvarchar, so equal values give equal hashes. For example, null cve and ptr with cta 'A', plu
    /// 'P' and horcanc 'H' hash the text ||A|P|H, and the longest key is 11+11+50+50+50 characters
    /// plus four separators, inside 400. The row is updated unless it is in status 1. When nothing
    /// was updated it inserts, and on a duplicate-key error (a status-1 row, or one added
    /// concurrently) it retries the update, so a status-1 row is never changed. Other errors are
    /// rethrown.
    /// </summary>
    public const string AlterPdvCdxVoidOutbox = """
ALTER PROCEDURE dbo.pdvcdxvoidoutbox_enqueue
    @pdvcdxcve       INT            = NULL,
    @pdvcdxptr       INT            = NULL,
    @pdvcdxcta       NVARCHAR(50)   = NULL,
    @pdvcdxcan       DECIMAL(18,4)  = NULL,
    @pdvcdxuni       DECIMAL(18,4)  = NULL,
    @pdvcdxsub       DECIMAL(18,4)  = NULL,
    @pdvcdxvod       NVARCHAR(2)    = NULL,
    @pdvcdxgtecanc   NVARCHAR(50)   = NULL,
    @pdvcdxord       NVARCHAR(50)   = NULL,
    @pdvcdxhorcanc   NVARCHAR(50)   = NULL,
    @pdvcdxplu       NVARCHAR(50)   = NULL,
    @pdvcdxiva       DECIMAL(18,4)  = NULL,
    @pdvcdxmca       NVARCHAR(50)   = NULL,
    @pdvcdxmcades    NVARCHAR(255)  = NULL,
    @pdvcdxnoml      NVARCHAR(255)  = NULL,
    @pdvcdxordname   NVARCHAR(255)  = NULL,
    @pdvcdxgtecancname NVARCHAR(255) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    DECLARE @key NVARCHAR(400) =
        ISNULL(CONVERT(NVARCHAR(50), @pdvcdxcve),'') + '|' +
        ISNULL(CONVERT(NVARCHAR(50), @pdvcdxptr),'') + '|' +
        ISNULL(@pdvcdxcta,'') + '|' +
        ISNULL(@pdvcdxplu,'') + '|' +
        ISNULL(@pdvcdxhorcanc,'');

    DECLARE @keyhash CHAR(64) =
        LOWER(CONVERT(VARCHAR(64), HASHBYTES('SHA2_256', @key), 2));

    UPDATE o
       SET o.pdvcdxcve = @pdvcdxcve,
           o.pdvcdxptr = @pdvcdxptr,
           o.pdvcdxcta = @pdvcdxcta,
           o.pdvcdxcan = @pdvcdxcan,
           o.pdvcdxuni = @pdvcdxuni,
           o.pdvcdxsub = @pdvcdxsub,
           o.pdvcdxvod = @pdvcdxvod,
           o.pdvcdxgtecanc = @pdvcdxgtecanc,
           o.pdvcdxord = @pdvcdxord,
           o.pdvcdxhorcanc = @pdvcdxhorcanc,
           o.pdvcdxplu = @pdvcdxplu,
           o.pdvcdxiva = @pdvcdxiva,
           o.pdvcdxmca = @pdvcdxmca,
           o.pdvcdxmcades = @pdvcdxmcades,
           o.pdvcdxnoml = @pdvcdxnoml,
           o.pdvcdxordname = @pdvcdxordname,
           o.pdvcdxgtecancname = @pdvcdxgtecancname
    FROM dbo.pdvcdxvoidoutbox AS o
    WHERE o.keyhash = @keyhash
      AND o.outboxstatus <> 1;

    IF @@ROWCOUNT = 0
    BEGIN
        BEGIN TRY
            INSERT INTO dbo.pdvcdxvoidoutbox
            (
                keyhash,
                pdvcdxcve, pdvcdxptr, pdvcdxcta, pdvcdxcan, pdvcdxuni, pdvcdxsub,
                pdvcdxvod, pdvcdxgtecanc, pdvcdxord, pdvcdxhorcanc, pdvcdxplu, pdvcdxiva,
                pdvcdxmca, pdvcdxmcades, pdvcdxnoml, pdvcdxordname, pdvcdxgtecancname
            )
            VALUES
            (
                @keyhash,
                @pdvcdxcve, @pdvcdxptr, @pdvcdxcta, @pdvcdxcan, @pdvcdxuni, @pdvcdxsub,
                @pdvcdxvod, @pdvcdxgtecanc, @pdvcdxord, @pdvcdxhorcanc, @pdvcdxplu, @pdvcdxiva,
                @pdvcdxmca, @pdvcdxmcades, @pdvcdxnoml, @pdvcdxordname, @pdvcdxgtecancname
            );
        END TRY
        BEGIN CATCH
            IF ERROR_NUMBER() NOT IN (2601, 2627) -- ya estaba (idempotente)
                THROW;

            UPDATE o
               SET o.pdvcdxcve = @pdvcdxcve,
                   o.pdvcdxptr = @pdvcdxptr,
                   o.pdvcdxcta = @pdvcdxcta,
                   o.pdvcdxcan = @pdvcdxcan,
                   o.pdvcdxuni = @pdvcdxuni,
                   o.pdvcdxsub = @pdvcdxsub,
                   o.pdvcdxvod = @pdvcdxvod,
                   o.pdvcdxgtecanc = @pdvcdxgtecanc,
                   o.pdvcdxord = @pdvcdxord,
                   o.pdvcdxhorcanc = @pdvcdxhorcanc,
                   o.pdvcdxplu = @pdvcdxplu,
                   o.pdvcdxiva = @pdvcdxiva,
                   o.pdvcdxmca = @pdvcdxmca,
                   o.pdvcdxmcades = @pdvcdxmcades,
                   o.pdvcdxnoml = @pdvcdxnoml,
                   o.pdvcdxordname = @pdvcdxordname,
                   o.pdvcdxgtecancname = @pdvcdxgtecancname
            FROM dbo.pdvcdxvoidoutbox AS o
            WHERE o.keyhash = @keyhash
              AND o.outboxstatus <> 1;
        END CATCH
    END
END
""";

    public const string AlterPdvCdxVoidOutboxPick = """
ALTER PROCEDURE dbo.pdvcdxvoidoutbox_pick
    @batchsize INT = 200
AS
BEGIN
    SET NOCOUNT ON;

    ;WITH cte AS (
        SELECT TOP (@batchsize) o.outboxid
        FROM dbo.pdvcdxvoidoutbox AS o WITH (READPAST, UPDLOCK, ROWLOCK)
        WHERE o.outboxstatus = 0
          AND (o.retryafterutc IS NULL OR o.retryafterutc <= SYSUTCDATETIME())
        ORDER BY o.outboxid
    )
    UPDATE o
       SET o.outboxstatus = 3 -- Processing
    OUTPUT
        inserted.outboxid, inserted.keyhash,
        inserted.pdvcdxcve, inserted.pdvcdxptr, inserted.pdvcdxcta,
        inserted.pdvcdxcan, inserted.pdvcdxuni, inserted.pdvcdxsub,
        inserted.pdvcdxvod, inserted.pdvcdxgtecanc, inserted.pdvcdxord, inserted.pdvcdxhorcanc,
        inserted.pdvcdxplu, inserted.pdvcdxiva, inserted.pdvcdxmca, inserted.pdvcdxmcades, inserted.pdvcdxnoml,
        inserted.pdvcdxordname, inserted.pdvcdxgtecancname
    FROM dbo.pdvcdxvoidoutbox o
    INNER JOIN cte ON cte.outboxid = o.outboxid;
END
""";

    public const string AlterPdvCdxVoidOutboxMarkSent = """
ALTER PROCEDURE dbo.pdvcdxvoidoutbox_marksent
    @ids dbo.bigintidlist READONLY
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE o
       SET o.outboxstatus = 1,
           o.sentutc = SYSUTCDATETIME()
    FROM dbo.pdvcdxvoidoutbox o
    INNER JOIN @ids i ON i.id = o.outboxid;
END
""";

    public const string AlterPdvCdxVoidOutboxMarkFailed = """
ALTER PROCEDURE dbo.pdvcdxvoidoutbox_markfailed
    @ids dbo.bigintidlist READONLY,
    @err NVARCHAR(1000) = NULL
AS
BEGIN
    SET NOCOUNT ON;

    UPDATE o
       SET o.outboxstatus = 2,
           o.attemptcount = o.attemptcount + 1,
           o.lasterror = @err,
           o.retryafterutc = DATEADD(MINUTE,
               CASE WHEN o.attemptcount < 5 THEN CONVERT(INT, POWER(2.0, o.attemptcount)) ELSE 30 END,
               SYSUTCDATETIME()
           )
    FROM dbo.pdvcdxvoidoutbox o
    INNER JOIN @ids i ON i.id = o.outboxid;
END
""";
}
