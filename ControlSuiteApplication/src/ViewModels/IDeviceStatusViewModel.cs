/*
 * Contract for one status indicator: text plus a Status value. Default interface members derive
 * flags from Status; grey means Disconnected or Calibrating, and red means Error or Leak.
 */
using System.ComponentModel;

namespace ControlSuiteApplication.ViewModels;

public interface IDeviceStatusViewModel : INotifyPropertyChanged
{
    public string StatusText { get; }
    public Status Status { get; }
    
    public bool IsSuccess => Status == Status.Success;
    public bool IsFailed => Status == Status.Failed;
    public bool IsDisconnected => Status == Status.Disconnected;
    public bool IsCalibrating => Status == Status.Calibrating;
    public bool IsLeak => Status == Status.Leak;
    public bool IsError => Status == Status.Error;
    
    public bool IsGrey => Status is Status.Disconnected or Status.Calibrating;
    public bool IsRed => Status is Status.Error or Status.Leak;
}
