/*
 * Configuration type with no members of its own, built through ConfigConnectRead's constructor.
 */
namespace ReaderTepl
{
    using BDConfigTepl;

    public sealed class ContainerConfigConnect : ConfigConnectRead
    {
        public ContainerConfigConnect(object connectinfo, ConnectConfigNode connectConf) : base(connectinfo, connectConf)
        {
        }
    }
}
