using System.Linq;
using System.Text;

namespace ReputationMinder
{
    /// <summary>
    /// Used in place of a robust response for cacheing.
    /// </summary>
    public struct SlimResponse
    {
        /// <summary>
        /// A default SlimResponse has a null Content.
        /// </summary>
        private string content;

        /// <summary>
        ///     Gets or sets the content.
        /// </summary>
        /// <value>
        ///     The content.
        /// </value>
        public string Content
        {
            get { return content; }
            set { content = value; }
        }

        private System.Net.HttpStatusCode statusCode;

        /// <summary>
        ///     Gets or sets the status code.
        /// </summary>
        /// <value>
        ///     The status code.
        /// </value>
        public System.Net.HttpStatusCode StatusCode
        {
            get { return statusCode; }
            set { statusCode = value; }
        }

        private long contentLength;

        /// <summary>
        ///     Gets or sets the length of the content.
        /// </summary>
        /// <value>
        ///     The length of the content.
        /// </value>
        public long ContentLength
        {
            get { return contentLength; }
            set { contentLength = value; }
        }

        /// <summary>
        /// Gets the hash.
        /// </summary>
        /// <value>
        /// The hash.
        /// </value>
        public string ContentHash
        {
            get
            {
                // The MD5 instance is created on every read and never disposed.
                var md5 = System.Security.Cryptography.MD5.Create();
                // A null Content makes GetBytes throw.
                var bytes = System.Text.Encoding.UTF8.GetBytes(this.Content);
                var hash = md5.ComputeHash(bytes);
                var sb = new StringBuilder();
                for (int i = 0; i < hash.Length; i++)
                {
                    // "X2" gives two uppercase hex digits per byte, so the 16-byte MD5 gives a
                    // 32-character string.
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }
    }
}
