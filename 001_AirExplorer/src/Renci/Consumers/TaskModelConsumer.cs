/*
 * Wraps a user control and two strings, and saves through that control as AttrUtilsInstance or
 * AnnotationClient, chosen by a string.
 */
using System.Windows.Forms;
using Renci.Instances;
using Renci.Schemes;

namespace Renci.Consumers
{
    class TaskModelConsumer : VisitorUtilsInstance
    {
        public TaskModelConsumer(string value, UserControl selection,
                                 string third)
        {
            VerifyCallback(third);
            ReflectCallback(value);
            SetCallback(selection);
        }

        public override ServerModelConsumer CountBatchProxy()
        {
            // When FindCallback returns "METADATA", the object from DisableCallback is saved as
            // AttrUtilsInstance; otherwise it is saved as AnnotationClient.
            if (FindCallback() == "METADATA")
                return (DisableCallback() as AttrUtilsInstance).Save();
            else
                return (DisableCallback() as AnnotationClient).Save();
        }
    }
}
