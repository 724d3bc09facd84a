/*
 * Catches exceptions thrown inside its child content, shows the message in an error dialog from
 * the cascaded parent page, then defers to the base boundary.
 */
using Qualedor.Blazor.Components.Base;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace Qualedor.Blazor.Components;

public class QualedorErrorBoundary : ErrorBoundary
{
    /// <summary>
    /// Must be cascaded by an ancestor under the name "ParentPage".
    /// </summary>
    [CascadingParameter(Name = "ParentPage")]
    public QualedorPageBase ParentPage { get; set; }
    
    protected override Task OnErrorAsync(Exception exception)
    {
        ParentPage.QualedorDialogService.Error("Непредвидена грешка", exception.Message);
        return base.OnErrorAsync(exception);
    }
}
