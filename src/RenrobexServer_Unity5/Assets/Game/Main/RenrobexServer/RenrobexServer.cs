/*
 * Sends requests to the server as ZServerOperation objects and polls them until they finish.
 * KickOperation starts an operation at once and adds it to the active list. QueueOperation only
 * stores it for later. Either call registers Process with ZProcessor when the ms_bProcessing flag
 * is clear. Process polls the active operations and drops finished ones. Once none remain, it
 * starts the oldest queued operation, or unregisters itself and clears the flag. Url,
 * EncryptionKey and EncryptionIV are read when an operation starts, so they must be set first.
 */
using UnityEngine;
using System.Collections;

public  static class RenrobexServer
{
    private static bool ms_bProcessing = false;
    private static ArrayList ms_oOperations = new ArrayList();
    private static ArrayList ms_oQueue = new ArrayList();

    public static string Url
    {
        get;
        set;
    }

    public static byte[] EncryptionKey
    {
        get;
        set;
    }

    public static byte[] EncryptionIV
    {
        get;
        set;
    }

    // キューの長さを取得
    public static int QueueSize
    {
        get
        {
            return ms_oQueue.Count;
        }
    }

    // サーバの時刻
    public static ZServerOperation GetServerTime()
    {
        ZServerOperation oOperation = new ZServerOperation();
        oOperation.Method = "GET";
        oOperation.PartialUrl = "ServerTime";

        KickOperation(oOperation);

        return oOperation;
    }

    // オペレーションを実行
    public static void KickOperation(ZServerOperation oOperation)
    {
        oOperation.Start();
        ms_oOperations.Add(oOperation);

        if (!ms_bProcessing)
        {
            ms_bProcessing = true;
            // The flag keeps Process registered only once while any work is pending.
            ZProcessor.Register(new ZProcessor.Delegate(Process));
        }
    }

    // キューにオペレーションを入れておく
    public static void QueueOperation(ZServerOperation oOperation)
    {
        // Queued operations start one at a time, and only after the active list empties. For
        // example, kick A and then queue B and C: B starts after A ends, and C starts after B
        // ends.
        ms_oQueue.Add(oOperation);

        if (!ms_bProcessing)
        {
            ms_bProcessing = true;
            ZProcessor.Register(new ZProcessor.Delegate(Process));
        }
    }

    // プロセッサー
    private static void Process()
    {
        // The index only advances when nothing is removed, because RemoveAt shifts the next item
        // into slot i.
        for (int i = 0; i < ms_oOperations.Count;)
        {
            ZServerOperation oOperation = (ZServerOperation)ms_oOperations[i];

            if (oOperation.Process())
            {
                ms_oOperations.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        if (ms_oOperations.Count == 0)
        {
            // 処理中のオペレーションがなくなったら、キューから次のを起動する
            if (ms_oQueue.Count > 0)
            {
                ZServerOperation oOperation = (ZServerOperation)ms_oQueue[0];
                ms_oQueue.RemoveAt(0);
                KickOperation(oOperation);
                // Returning keeps Process registered, so the newly kicked operation is polled on a
                // later call.
                return;
            }

            // ゼロの場合には登録解除した上で処理を中止
            ZProcessor.Unregister(new ZProcessor.Delegate(Process));
            // Clearing the flag lets the next Kick or Queue call register Process again.
            ms_bProcessing = false;
        }
    }
}
