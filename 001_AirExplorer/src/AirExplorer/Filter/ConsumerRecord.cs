using System;
using System.Net;

namespace AirExplorer.Filter {
	/// <summary>
	/// Custom WebClient driver for Mega  API
	/// sets the request timeout and accepts compressed responses
	/// </summary>
    internal class ConsumerRecord : WebClient {
	    private int _timeoutSeconds;

	     /// <summary>
		/// Custom WebClient initializer
		/// </summary>
		/// <param name="timeoutSeconds">timeout in sec</param>	
	    public ConsumerRecord(int timeoutSeconds) {
	        _timeoutSeconds = timeoutSeconds;
	    }

	    protected override WebRequest GetWebRequest(Uri address) {
	        var val = base.GetWebRequest(address) as HttpWebRequest;
	        // The timeout is given in seconds but HttpWebRequest expects milliseconds.
	        val.Timeout = _timeoutSeconds*1000;
            val.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip, deflate");
	        // Requests compressed replies and decompresses them transparently, so callers always
	        // read plain text.
	        val.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
	        return val;
	    }
	}
}
