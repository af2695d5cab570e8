/*
 * Bus command that reports the SSO service is up.
 */
using dalrimex.Bus.Saga.Contracts;

namespace solneVik.SSO.Core;

public record SsoIsUp : IsUpCommand;
