/*
 * Button subclass with no members of its own; styles can select it by type.
 */
using Avalonia.Controls;

namespace DraroBex.Views.TemplatedControls;

public class BrirorexTextButton : Button
{ }
