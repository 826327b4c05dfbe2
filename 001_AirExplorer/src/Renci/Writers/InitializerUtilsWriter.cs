/*
 * Union-style struct in which all four fields sit at offset 0 and share one block of memory, so
 * writing any field overwrites the others and only the last one written holds meaningful data.
 */
using System.Runtime.InteropServices;
using AirExplorer.Annotations;
using AirExplorer.Serialization;
using AirExplorer.Structs;

namespace Renci.Writers
{
    [StructLayout(LayoutKind.Explicit)]
    struct InitializerUtilsWriter
    {
        [FieldOffset(0)]
        public ManagerClassStruct _ParameterModel;

        [FieldOffset(0)]
        public MappingValueAnnotation registryModel;

        [FieldOffset(0)]
        public DefinitionModel watcherModel;

        [FieldOffset(0)]
        public FieldDispatcherSerializer m_InstanceModel;
    }
}
