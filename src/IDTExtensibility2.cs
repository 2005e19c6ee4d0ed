using System;
using System.Runtime.InteropServices;

namespace DordeZo.OutlookAddin
{
    /// <summary>
    /// The COM interface that Office calls on every add-in as it loads and unloads it. Declared
    /// here under its own IID, so the add-in needs no extensibility assembly beside it.
    /// </summary>
    [ComVisible(true)]
    [Guid("B65AD801-ABAF-11D0-BB8B-00A0C90F2744")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface IDTExtensibility2
    {
        [DispId(1)]
        void OnConnection([MarshalAs(UnmanagedType.IDispatch)] object application, ext_ConnectMode connectMode,
            [MarshalAs(UnmanagedType.IDispatch)] object addInInst, ref Array custom);

        [DispId(2)]
        void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom);

        [DispId(3)]
        void OnAddInsUpdate(ref Array custom);

        [DispId(4)]
        void OnStartupComplete(ref Array custom);

        [DispId(5)]
        void OnBeginShutdown(ref Array custom);
    }

    /// <summary>Why Office connects the add-in.</summary>
    public enum ext_ConnectMode
    {
        ext_cm_AfterStartup = 0,
        ext_cm_Startup = 1,
        ext_cm_External = 2,
        ext_cm_CommandLine = 3,
    }

    /// <summary>Why Office disconnects the add-in.</summary>
    public enum ext_DisconnectMode
    {
        ext_dm_HostShutdown = 0,
        ext_dm_UserClosed = 1,
    }
}
