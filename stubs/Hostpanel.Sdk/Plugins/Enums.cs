// Stand-in for the host panel's plugin SDK, written from this plugin's calls; not the SDK itself.
namespace Hostpanel.Sdk.Plugins.Enums;

public enum GatewayPaymentState { Pending, Paid, Declined }

public enum PaymentRefundState { Pending, Completed, Failed }

public enum PluginHttpFault { Transport, Timeout, ResponseTooLarge, HostRejected }

public enum PluginArea { Public, Panel }

public enum PluginRouteMethod { Get, Post }

public enum PluginHealth { Ok, Warning, Error }
