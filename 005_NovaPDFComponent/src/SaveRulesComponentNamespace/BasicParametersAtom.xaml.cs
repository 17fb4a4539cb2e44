using System.Windows;
using System.Windows.Controls;

namespace NovaPDFComponent.SaveRulesComponentNamespace
{
}
