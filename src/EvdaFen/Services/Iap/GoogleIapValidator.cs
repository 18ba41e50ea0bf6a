/*
 * Checks a Google Play purchase against a remote validation endpoint and reports the verdict
 * through a bool callback. StartValidate builds a GET URL from the product id and purchase token.
 * It hands the StartValidateReceipt coroutine to the main-thread dispatcher, which runs the
 * request. The callback gets true only when the JSON reply is an object whose is_valid value
 * prints as "True".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using fastJSON;
using EvdaFen.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace EvdaFen.Services.Iap
{
    class GoogleIapValidator
    {
        private string _productId;
        private string _purchaseToken;
        public string BaseUrl = "https://iap-validator.example/default/googleplayvalidator";

        public GoogleIapValidator(string productId, string purchaseToken)
        {
            _productId = productId;
            _purchaseToken = purchaseToken;
        }

        public void StartValidate(Action<bool> callback)
        {
            // BaseUrl is read at call time, so changing it after construction but before this call
            // changes where the request goes; the id and token are appended exactly as given.
            string url = BaseUrl + "?product_id="+_productId+"&purchase_token="+_purchaseToken;
            UIThreadDispatcher.Instance.EnqueueOnMainThread(StartValidateReceipt(url,callback));
        }
        
        public IEnumerator StartValidateReceipt(string url,Action<bool> callback)
        {
            using (UnityWebRequest www = UnityWebRequest.Get(url))
            {
                // Yielding the send suspends the coroutine until the request finishes, so the
                // result checks below run only afterwards.
                yield return www.Send();

                if (www.isError)
                {
                    Debug.LogError(www.downloadHandler.text);
                    callback(false);
                }
                else
                {
                    Debug.Log(www.downloadHandler.text);
                    var validateResult = JSON.Parse(www.downloadHandler.text);
                    if (validateResult is Hashtable)
                    {
                        Hashtable test = (Hashtable) validateResult;
                        // Both keys are read before the verdict, so a reply missing either key
                        // throws here and the callback is never called.
                        String is_valid = test["is_valid"].ToString();
                        String receipt = test["receipt"].ToString();
                        Debug.Log("is_valid: "+is_valid);
                        Debug.Log("receipt:"+receipt);

                        // The comparison is case-sensitive against the printed value, so only a
                        // value whose ToString gives exactly "True" counts as valid.
                        if (is_valid=="True")
                        {
                            callback(true);
                        }
                        else
                        {
                            callback(false);
                        }
                    }
                    else
                    {
                        callback(false);
                    }
                }
            }
        }
    }
}
