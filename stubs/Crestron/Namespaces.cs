// Stand-in for the Crestron SDK: namespaces the code names in its usings but takes no type from here.
namespace Crestron.SimplSharpPro { internal static class Namespace { } }
namespace Crestron.SimplSharpPro.CrestronThread { internal static class Namespace { } }
namespace Crestron.SimplSharpPro.Diagnostics { internal static class Namespace { } }
namespace Crestron.SimplSharpPro.DeviceSupport { internal static class Namespace { } }
namespace Crestron.AppHelperClassesv2_0 { internal static class Namespace { } }
namespace Crestron.AppHelperClassesv2_0.RequestClasses { internal static class Namespace { } }
namespace SimplSharpNewtonsoft { internal static class Namespace { } }
