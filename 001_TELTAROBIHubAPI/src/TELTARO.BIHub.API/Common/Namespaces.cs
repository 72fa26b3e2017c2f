// Namespaces that the controllers and linked models import, with nothing of theirs referenced.
namespace TELTARO.BIHub.API.Auth { }
namespace TELTARO.BIHub.API.Services { }
namespace TELTARO.BIHub.EmailService.Constants { }
