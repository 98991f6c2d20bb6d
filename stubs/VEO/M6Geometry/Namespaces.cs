// Stand-in for namespaces of the maker's libraries M6Geometry, M6 and M6ObjectGraph that the code
// imports (using directives) but takes nothing from: one marker type each, so the directives resolve.
namespace M6Geometry.Query { public static class QueryNamespace { } }
namespace M6Geometry.Structs { public static class StructsNamespace { } }
namespace M6Geometry.Primitives { public static class PrimitivesNamespace { } }
namespace M6Geometry.Abstract { public static class AbstractNamespace { } }
namespace M6Geometry.ObjectProperties.RecordDefinitions { public static class RecordDefinitionsNamespace { } }
namespace M6ObjectGraph { public static class M6ObjectGraphNamespace { } }
namespace M6 { public static class M6Namespace { } }
