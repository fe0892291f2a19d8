/*
 * Drives the Windows Firewall policy object to block outbound traffic except through one named
 * interface and to listed server addresses over UDP. Enable snapshots each profile's default
 * outbound action, sets every profile to block, adds allow rules and returns the snapshot. The
 * caller must keep that snapshot and pass it to Disable, which restores those actions and deletes
 * every rule whose name starts with RulePrefix.
 */
using NetFwTypeLib;
using System;
using System.Collections.Generic;
using System.Net;

namespace ZenroDor.Commons;

/// <summary>
/// Enables Internet connectivity only when a specific VPN is connected
/// </summary>
public sealed class KillSwitchManager
{
    private readonly INetFwPolicy2 _policy;

    private const string RulePrefix = "ZenroDor KillSwitch";

    public KillSwitchManager()
    {
        _policy = (INetFwPolicy2)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FwPolicy2"));
    }

    public Dictionary<NET_FW_PROFILE_TYPE2_, NET_FW_ACTION_> Enable(string winTunAlias, IPAddress[] allowedIpList)
    {
        // The snapshot is taken before blocking. Otherwise Disable would restore the block itself.
        var defaultProfiles = GetDefaultPolicies();

        SetDefaultOutboundBlock();
        AddAllowWinTunRule(winTunAlias);

        foreach (var ip in allowedIpList)
        {
            AddAllowVpnServerRule(ip.ToString());
        }


        return defaultProfiles;
    }

    public void Disable(Dictionary<NET_FW_PROFILE_TYPE2_, NET_FW_ACTION_> defaultProfiles)
    {
        RestoreDefaultPolicies(defaultProfiles);
        RemoveOurRules();
    }

    private Dictionary<NET_FW_PROFILE_TYPE2_, NET_FW_ACTION_> GetDefaultPolicies()
    {
        var defaultProfiles = new Dictionary<NET_FW_PROFILE_TYPE2_, NET_FW_ACTION_>();
        foreach (NET_FW_PROFILE_TYPE2_ profile in Enum.GetValues(typeof(NET_FW_PROFILE_TYPE2_)))
        {
            // NET_FW_PROFILE2_ALL is skipped so that only individual profiles are read and
            // written.
            if (profile != NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL)
            {
                defaultProfiles[profile] = _policy.DefaultOutboundAction[profile];
            }
        }

        return defaultProfiles;
    }

    private void SetDefaultOutboundBlock()
    {
        foreach (NET_FW_PROFILE_TYPE2_ profile in Enum.GetValues(typeof(NET_FW_PROFILE_TYPE2_)))
        {
            if (profile != NET_FW_PROFILE_TYPE2_.NET_FW_PROFILE2_ALL)
            {
                _policy.DefaultOutboundAction[profile] = NET_FW_ACTION_.NET_FW_ACTION_BLOCK;
            }
        }
    }

    private void RestoreDefaultPolicies(Dictionary<NET_FW_PROFILE_TYPE2_, NET_FW_ACTION_> defaultProfiles)
    {
        // Only profiles present in the dictionary are restored, so an empty dictionary leaves
        // outbound blocking in place.
        foreach (var profile in defaultProfiles)
        {
            _policy.DefaultOutboundAction[profile.Key] = profile.Value;
        }
    }

    private void AddAllowWinTunRule(string alias)
    {
        // The name begins with RulePrefix, which lets RemoveOurRules find the rule later.
        INetFwRule rule = CreateBaseRule("ZenroDor KillSwitch Allow Interface");
        rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
        rule.Interfaces = new object[] { alias };
        // 256 is the firewall's value for any protocol.
        rule.Protocol = 256; // All protocols
        _policy.Rules.Add(rule);
    }

    private void AddAllowVpnServerRule(string ip)
    {
        INetFwRule rule = CreateBaseRule("ZenroDor KillSwitch Allow Server");
        rule.Action = NET_FW_ACTION_.NET_FW_ACTION_ALLOW;
        // One rule per address, all with the same name. An empty allowedIpList adds only the
        // interface rule.
        rule.RemoteAddresses = ip;
        rule.Protocol = 17; // UDP
        _policy.Rules.Add(rule);
    }

    private INetFwRule CreateBaseRule(string name)
    {
        INetFwRule rule = (INetFwRule)Activator.CreateInstance(Type.GetTypeFromProgID("HNetCfg.FWRule"));
        rule.Name = name;
        rule.Description = "ZenroDor Kill Switch";
        rule.Direction = NET_FW_RULE_DIRECTION_.NET_FW_RULE_DIR_OUT;
        rule.Enabled = true;
        rule.InterfaceTypes = "All";
        return rule;
    }

    private void RemoveOurRules()
    {
        // Names are gathered before removal, so the rule collection is not changed while it is
        // being enumerated. A name can appear several times, and Remove is called once per entry.
        var toRemove = new List<string>();
        foreach (INetFwRule rule in _policy.Rules)
        {
            if (rule.Name.StartsWith(RulePrefix))
            {
                toRemove.Add(rule.Name);
            }
        }

        foreach (var name in toRemove)
        {
            _policy.Rules.Remove(name);
        }
    }
}
