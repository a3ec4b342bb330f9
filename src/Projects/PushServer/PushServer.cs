/*
 * Empty class; DeviceConnection's constructor takes one as its pushServer argument.
 */
namespace PushServer
{
    public class PushServer
    {
    }
}
