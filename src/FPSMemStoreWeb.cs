/*
 * Posts each record's key/value pairs as text to WebStoreAddress, using a new WebClient for every
 * record, and neither waits for nor checks the upload result.
 */
using System;
using System.Net;
using System.Collections.Specialized;
using UnityEngine;

/// <summary>
/// Sends recorded data to the web server (request type POST) at specific address.
/// </summary>
public class FPSMemStoreWeb : FPSMemStoreAbstract
{
    public string WebStoreAddress;

    public override void Store(FPSMemRecord[] records)
    {
        foreach (FPSMemRecord record in records)
        {
            Store(record);
        }
    }

    void Store(FPSMemRecord record)
    {
        string token = Guid.NewGuid().ToString();
        // The random GUID only tags the async upload as its user token, and this call returns
        // before the request completes.
        CreateWebClient().UploadValuesAsync(new Uri(WebStoreAddress), "POST", CreateParams(record), token);
    }

    WebClient CreateWebClient()
    {
        return new WebClient();
    }

    NameValueCollection CreateParams(FPSMemRecord record)
    {
        var nvp = new NameValueCollection();
        foreach (var pair in record.Data())
        {
            nvp.Add(pair.Key, pair.Value.ToString());
        }
        return nvp;
    }
}
