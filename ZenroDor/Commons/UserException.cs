namespace ZenroDor.Commons;

internal class UserException(string message) : Exception(message);

internal class SubscriptionExpiredException : Exception;
