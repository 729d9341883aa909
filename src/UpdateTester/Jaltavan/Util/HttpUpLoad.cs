/*
 * Builds a multipart/form-data POST body in memory from a FormResourceCollection, sends it, and
 * returns the server's response stream. The shorter overloads pass null for the query and cookies
 * to the four-argument UpLoad. That method writes one part per resource, closes the body with the
 * boundary terminator, and posts it with a 15-second timeout.
 */
using System;
using System.Text;
using System.Net;
using System.IO;

namespace Jaltavan.Util
{
    class HttpUpLoad
    {
        private const string NewLine = "\r\n";

        /// <summary>
        /// Part header: boundary line, form-field name and file name, content type, then the blank
        /// line that separates headers from content.
        /// </summary>
        private static byte[] PostHeader(string boundary, string formName, string fileName, string cType)
        {
            Encoding e = Encoding.UTF8;
            return e.GetBytes("--" + boundary + NewLine +
                          "Content-Disposition: form-data; name=\"" + formName +
                          "\"; filename=\"" + fileName + "\"" + NewLine +
                          "Content-Type: " + cType + NewLine + NewLine);
        }

        public static Stream UpLoad(FormResourceCollection res, string url)
        {
            return UpLoad(res,url,null,null);
        }public static Stream UpLoad(FormResourceCollection res, string url, string queary)
        {
            return UpLoad(res, url, queary, null);
        }public static Stream UpLoad(FormResourceCollection res, string url, CookieContainer cookies)
        {
            return UpLoad(res, url, null, cookies);
        }

        public static Stream UpLoad(FormResourceCollection res, string url, string queary, CookieContainer cookies)
        {
            // Each part is header, resource bytes and CRLF; the body ends with "--boundary--" and
            // CRLF.
            string boundary = Guid.NewGuid().ToString()+"--";
            byte[] newLine = Encoding.UTF8.GetBytes(NewLine);
            MemoryStream s = new MemoryStream();
            foreach (FormResourceCollection.Resource r in res.GetEnumerable())
            {
                byte[] temp = PostHeader(boundary,r.Form,r.Name,"application/octet-stream");
                s.Write(temp,0,temp.Length);
                r.WriteTo(s);
                s.Write(newLine,0,newLine.Length);
            }
            byte[] trail = System.Text.Encoding.ASCII.GetBytes("--" + boundary + "--" + NewLine);
            s.Write(trail, 0, trail.Length);
            // The query is appended only when it is non-empty, so "a=1" turns url into url?a=1.
            if (queary != null)
            {
                if (queary != "")
                {
                    url = url + "?" + queary;
                }
            }
            //Connect
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            req.Timeout = 15000;
            req.ContentType = "multipart/form-data; boundary=" + boundary;
            req.Method = "POST";
            // Position equals the bytes written so far, so it sets the length before the stream is
            // rewound for copying.
            req.ContentLength = s.Position;
            if (cookies != null)
            {
                req.CookieContainer = cookies;
            }
            s.Position = 0;
            s.WriteTo(req.GetRequestStream());
            System.Net.WebResponse resp = req.GetResponse();
            return resp.GetResponseStream();
        }
    }
}
