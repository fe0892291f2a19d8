' Stand-in for the Windows Firewall COM type library (FirewallAPI.dll, NetFwTypeLib), which
' dotnet build cannot import: the interfaces and enums that KillSwitchManager uses, declared with
' the real interface IDs and DISPIDs. On Windows they bind to HNetCfg.FwPolicy2 / HNetCfg.FWRule.
Imports System.Collections
Imports System.Runtime.InteropServices

Namespace NetFwTypeLib

    ''' <summary>
    ''' Only the policy, rule-collection and rule members listed here are declared; the real library
    ''' also defines others, such as Count and Item on the rule collection, and LocalPorts and
    ''' ApplicationName on a rule.
    ''' </summary>
    Public Enum NET_FW_PROFILE_TYPE2_
        NET_FW_PROFILE2_DOMAIN = 1
        NET_FW_PROFILE2_PRIVATE = 2
        NET_FW_PROFILE2_PUBLIC = 4
        NET_FW_PROFILE2_ALL = &H7FFFFFFF
    End Enum

    Public Enum NET_FW_ACTION_
        NET_FW_ACTION_BLOCK = 0
        NET_FW_ACTION_ALLOW = 1
    End Enum

    Public Enum NET_FW_RULE_DIRECTION_
        NET_FW_RULE_DIR_IN = 1
        NET_FW_RULE_DIR_OUT = 2
    End Enum

    <ComImport, Guid("98325047-C671-4174-8D81-DEFCD3F03186"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface INetFwPolicy2
        <DispId(7)> ReadOnly Property Rules As INetFwRules
        <DispId(13)> Property DefaultOutboundAction(profileType As NET_FW_PROFILE_TYPE2_) As NET_FW_ACTION_
    End Interface

    <ComImport, Guid("9C4C6277-5027-441E-AFAE-CA1F542DA009"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface INetFwRules
        Inherits IEnumerable
        <DispId(2)> Sub Add(rule As INetFwRule)
        <DispId(3)> Sub Remove(name As String)
    End Interface

    <ComImport, Guid("AF230D27-BABA-4E42-ACED-F524F22CFCE2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)>
    Public Interface INetFwRule
        <DispId(1)> Property Name As String
        <DispId(2)> Property Description As String
        <DispId(5)> Property Protocol As Integer
        <DispId(9)> Property RemoteAddresses As String
        <DispId(11)> Property Direction As NET_FW_RULE_DIRECTION_
        <DispId(12)> Property Interfaces As Object
        <DispId(13)> Property InterfaceTypes As String
        <DispId(14)> Property Enabled As Boolean
        <DispId(18)> Property Action As NET_FW_ACTION_
    End Interface

End Namespace
