namespace ALDENO.Services.Abstractions;

using Microsoft.AspNetCore.Http;
using System;
using System.Threading.Tasks;

/// <summary>
/// Error hooks: an HTTP exception handler for an HttpContext, a Register call and an admin report
/// whose encodeMessage flag defaults to true.
/// </summary>
public interface IErrorReporting
{
	Task HandleHttpExceptionAsync(HttpContext context);
	void Register();
	Task ReportErrorToAdminAsync(
		string errorMessage,
		Exception exception,
		bool encodeMessage = true);

}
