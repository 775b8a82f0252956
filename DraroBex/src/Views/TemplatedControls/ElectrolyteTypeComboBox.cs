/*
 * ComboBox subclass with no added members; styles can select it by type.
 */
using Avalonia.Controls;

namespace DraroBex.Views.TemplatedControls;

public class ElectrolyteTypeComboBox : ComboBox
{ }
