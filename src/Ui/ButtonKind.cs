/*
 * Lists three button kinds; Normal, being zero, is the default value.
 */
namespace WeldeFen.Ui;

public enum ButtonKind { Normal, Primary, Danger }
