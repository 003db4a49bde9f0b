/*
 * Holds the outcome of a data operation as a status code and a message. Success is decided by
 * comparing Code with a stored success code.
 */
namespace QualeLor.iService.Data.Common
{
    public class DbResult
    {
        #region 构造

        /// <summary>
        /// Defaults to "0" for success and "-1" for error, and a new instance starts out
        /// successful.
        /// </summary>
        public DbResult() : this("0", "-1") { }

        public DbResult(string successCode, string errorCode)
        {
            SuccessCode = successCode;
            ErrorCode = errorCode;
            Code = successCode;
        }
        #endregion

        #region 参数
        /// <summary>
        /// 成功代码
        /// </summary>
        protected string SuccessCode { get; set; }
        /// <summary>
        /// 失败代码
        /// </summary>
        protected string ErrorCode { get; set; }
        /// <summary>
        /// 操作状态码，0/-1等相关状态
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 操作消息
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// 自动检查操作是否成功，且能自动更改状态码
        /// </summary>
        public bool IsSuccess
        {
            get { return this.Code == this.SuccessCode; }
            // Setting false writes ErrorCode into Code. Any other code written directly also reads
            // as failure unless it equals SuccessCode.
            set { this.Code = value ? this.SuccessCode : this.ErrorCode; }
        }
        #endregion

        #region 方法
        /// <summary>
        /// 重置，清空消息，设置状态码为成功
        /// </summary>
        public void Reset()
        {
            this.Code = this.SuccessCode;
            this.Message = string.Empty;
        }
        #endregion
    }
}
