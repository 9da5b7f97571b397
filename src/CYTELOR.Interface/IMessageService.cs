/*
 * Contracts for messaging. A client channel is opened and closed explicitly, reports connect,
 * disconnect and received bytes through events, and sends bytes or text with a bool result. A
 * monitor hands each received content to the callback given to BeginListen until StopListen is
 * called.
 */
namespace CYTELOR.Interface
{
    /// <summary>
    /// 通道已连接
    /// </summary>
    public delegate void ChanelConnected();

    /// <summary>
    /// 通道已断开
    /// </summary>
    public delegate void ChanelDisconnected();

    /// <summary>
    /// 收到消息内容
    /// </summary>
    public delegate void ReceivedMessageContent(byte[] messageContent);

    /// <summary>
    /// 消息服务(客户端通道)
    /// </summary>
    public interface IMessageService
    {
        event ChanelConnected OnChanelConnected;

        event ChanelDisconnected OnChanelDisconnected;

        event ReceivedMessageContent OnReceivedMessageContent;

        void Open();

        void Close();

        bool IsConnected();

        bool SendMessage(byte[] messageContent);

        bool SendMessage(string messageContent);
    }

    /// <summary>
    /// 消息监听服务
    /// </summary>
    public interface IMonitor
    {
        void BeginListen(ReceivedMessageContent receivedMessage);

        void StopListen();
    }
}
