/*
 * Builds and handles the access-request form that is shown as a partial view on the search results
 * page. GetRequestAccess fills the form from the requester's CAS attributes and a sorted dropdown
 * of active candidates. The POST action renders a Handlebars template with the requester's details
 * and the chosen employee's name, then emails the result to an office address taken from
 * configuration. The two actions share state through TempData: the POST stores EmailSent and
 * MessageHidden and then calls GetRequestAccess, which reads MessageHidden back when it rebuilds
 * the form.
 */
using System.Collections;
using System.Net.Mail;
using HandlebarsDotNet;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using NLog;
using Porter.App.Models;
using Porter.Data.Models;
using Porter.Data.Services;

namespace Porter.App.Controllers
{
    public class PorterRequestController : BaseController
    {
        private readonly UserRoleService _userRoleService;
        /// <summary>
        /// NLog logger named after this class; it only records failures from sending the email.
        /// </summary>
        private readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Read once in the constructor; it decides which configured office address receives the
        /// request email.
        /// </summary>
        private readonly bool _routeUnitViceProvost;

        public PorterRequestController(
            UserManager<IdentityUser> userManager,
            HttpContextService httpContextService,
            EmailService emailService,
            UserRoleService userRoleService,
            IConfiguration configuration) :
            base(userManager, emailService, httpContextService, configuration)
        {
            _userRoleService = userRoleService;
            // The comparison is exact and case-sensitive, so only the string "true" turns it on.
            // "True", a missing key or any other value routes mail to the admin office.
            _routeUnitViceProvost = configuration["RouteUnitViceProvost"] == "true";
        }

        /// <summary>
        /// Populates and returns the request access form as a PartialView to the search results page.
        /// </summary>
        /// <returns></returns>
        [Authorize]
        public async Task<IActionResult> GetRequestAccess(int employeeId, string employeeName)
        {
            // Model Data
            var requesterName = HttpContextService.GetCASAttribute(CASAttributes.FirstName);
            // The phone number and email prefill the form and are also copied into ReferenceData
            // for the view.
            var requesterPhoneNumber = HttpContextService.GetCASAttribute(CASAttributes.PhoneNumber);
            var requesterEmail = HttpContextService.GetCASAttribute(CASAttributes.RemainEmail);

            // Check if user sent anonymous feedback to Admin
            var hidden = TempData["MessageHidden"];

            // Creat dropdown of candidates.
            var candidates = await _userRoleService.GetAllActiveCandidateUsers();

            // Display them in the order of lastname, firstname
            ViewData["EmployeeSelections"] = new SelectList(
                items: candidates.OrderBy(c => c.User.LastName).ThenBy(c => c.User.FirstName),
                nameof(Porter_Users.Id), nameof(GetFullName)
            );

            // MessageHidden is true only when TempData holds a boolean true. Any other value, or
            // nothing, gives false. HiddenMessage is "no message" when TempData is empty.
            // Otherwise it wraps the stored value, so a stored true becomes "<p>Admin: True</p>".
            return PartialView("_RequestAccess", new RequestAccessViewModel()
            {
                RequestFormModel = new RequestFormModel()
                {
                    MessageHidden = hidden as bool? ?? false,
                    HiddenMessage = hidden == null ? "no message" : "<p>Admin: " + hidden + "</p>",
                    RequestFullName = requesterName,
                    RequestPhone = requesterPhoneNumber,
                    RequestEmail = requesterEmail,
                    SelectedEmployeeId = employeeId,
                    SelectedEmployeeFullName = employeeName
                },
                ReferenceData = new RequestFormReferenceData()
                {
                    FirstName = requesterName,
                    PhoneNumber = requesterPhoneNumber,
                    EmailAddress = requesterEmail,
                    FacultyName = employeeName
                }
            });
        }

        /// <summary>
        /// Sends the request access form email to Admin.
        /// </summary>
        /// <returns></returns>
        [Authorize]
        [HttpPost]
        [Route("/PorterRequest/GetRequestAccess")]
        public async Task<IActionResult> Index(RequestFormModel requestFormModel)
        {
            // Get the template
            var templateText = await _emailService.GetAccessRequestFormToAdminTemplate();

            // Create the handlebars template
            var hbrsTemplate = Handlebars.Compile(templateText);

            // Model data
            var requesterPid = HttpContextService.GetPID();
            // Uses the full name from CAS, while the GET form uses only the first name.
            var requesterName = HttpContextService.GetUserFullNameFromCAS();
            var requesterPhoneNumber = HttpContextService.GetCASAttribute(CASAttributes.PhoneNumber);
            var requesterEmail = HttpContextService.GetCASAttribute(CASAttributes.RemainEmail);
            // The candidate list is used only to look up the selected employee's FullName for the
            // template.
            var candidates = await GetEmployeeList();

            // Make sure we're sending the email to them (for splunking purposes)
            requesterEmail = _emailService.GetRealRecipientEmail(requesterEmail);

            // Source Array
            var contentSourceArray = new ArrayList();

            // Gets the employee name and PID matching the PID sent by the view.
            string emailBody = "edit here";
            // If no candidate matches, FirstOrDefault returns null and FacultyName below becomes
            // null instead of throwing.
            var employee = candidates.Where(e => e.PID.Equals(requestFormModel.SelectedEmployeeId)).FirstOrDefault();
            // The ArrayList holds a single anonymous object, and only element 0 is passed to the
            // template.
            contentSourceArray.Add(new
            {
                PID = requesterPid,
                FacultyName = employee?.FullName,
                SenderName = requesterName,
                PhoneNumber = requesterPhoneNumber,
                Requests = new
                {
                    FullName = emailBody
                }
            });

            // Render the email to string
            var renderedEmailSubject = hbrsTemplate(contentSourceArray[0]);
            // The subject and the body are both rendered from the same compiled template and the
            // same data object.
            var renderedEmailBody = hbrsTemplate(contentSourceArray[0]);

            // Send the email
            try
            {
                var message = new MailMessage()
                {
                    From = new MailAddress(
                    address: _config["ApplicationProcessing:ApplicantTracking2Target"],
                        displayName: requesterName),
                    Subject = renderedEmailSubject,
                    Body = renderedEmailBody
                };

                // This replaces the From address set in the initializer, so the message goes out
                // from the requester's email and name.
                message.From = new MailAddress(address: requesterEmail, displayName: requesterName);
                // The recipient is the provost office address when RouteUnitViceProvost is "true",
                // and the admin office address otherwise.
                message.To.Add(_routeUnitViceProvost ? _config["RequestAccessId:ProvostOfficeEmail"] : _config["RequestAccessId:AdminOfficeEmail"]);
                // The rendered template is sent as HTML.
                message.IsBodyHtml = true;
                await _emailService.SendSingleMailAsync(message, "RequestAccessFormToAdmin");
                // These flags are written only after SendSingleMailAsync returns, so a failed send
                // leaves them unset.
                TempData["EmailSent"] = true;
                TempData["MessageHidden"] = requestFormModel.MessageHidden;
            }
            catch (Exception e)
            {
                // Any exception from building or sending the message is logged and not rethrown,
                // so the user still gets the form back.
                logger.Error(e);
            }

            // MessageHidden was just stored in TempData, so the rebuilt form reads it back through
            // TempData["MessageHidden"].
            return await GetRequestAccess(0, null); // The form only displays if employeeId == 0
        }
    }
}
