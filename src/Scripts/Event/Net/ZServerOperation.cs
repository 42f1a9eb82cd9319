/*
 * Wraps one HTTP request made through Unity's WWW and reports its outcome. Start builds the URL
 * from RenrobexServer.Url plus PartialUrl. With no Data it sends a plain request; otherwise it
 * posts the encrypted, hashed Data as a multipart form field. Process polls the request. Once the
 * request is done, Process stores Error or Result, sets IsDone and releases the request. Start
 * must run before Process, which reads the request Start created.
 */
using UnityEngine;
using System.Collections.Generic;


public class ZServerOperation
{
    private WWW m_oWWW;

    public ZServerOperation()
    {
    }

    public string Method
    {
        get;
        set;
    }

    public string PartialUrl
    {
        get;
        set;
    }

    public byte[] Data
    {
        get;
        set;
    }

    public bool IsDone
    {
        get;
        private set;
    }

    public string Error
    {
        get;
        private set;
    }

    public string Result
    {
        get;
        private set;
    }

    public void Start()
    {
        string url = RenrobexServer.Url + PartialUrl;

        if (Data == null)
        {
            m_oWWW = new WWW(url);
            return;
        }

        // The key and IV are whatever RenrobexServer holds at the moment Start runs.
        byte[] hashedEncryptedData = ZCrypto.EncryptAndHash(Data, RenrobexServer.EncryptionKey, RenrobexServer.EncryptionIV);

        WWWForm form = new WWWForm();
        form.AddBinaryData("data",hashedEncryptedData);
        string keyStr = "Content-Type";

        // The form's Content-Type, which carries the multipart boundary, is copied with all double
        // quotes removed and sent as the only extra header.
        string multiContentType = form.headers[keyStr].ToString();
        multiContentType = multiContentType.Replace("\"", string.Empty);
        Dictionary<string, string> headers = new Dictionary<string, string>();
        headers.Add(keyStr, multiContentType);
        m_oWWW = new WWW(url, form.data, headers);
    }

    internal bool Process()
    {
        if (m_oWWW.isDone)
        {
            // Exactly one of Error or Result gets set: a transport error wins, and a null body
            // gives a fixed message.
            if (m_oWWW.error != null)
            {
                Error = m_oWWW.error;
            }
            else if (m_oWWW.text == null)
            {
                Error = "No result!";
            }
            else
            {
                Result = m_oWWW.text;
            }

            IsDone = true;
            // The request is released once its outcome has been copied into the properties.
            m_oWWW.Dispose();
            m_oWWW = null;
        }

        return IsDone;
    }
}
