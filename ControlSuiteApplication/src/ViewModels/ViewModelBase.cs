/*
 * Empty base class; all behaviour comes from CommunityToolkit's ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace ControlSuiteApplication.ViewModels;

public class ViewModelBase : ObservableObject
{
}
