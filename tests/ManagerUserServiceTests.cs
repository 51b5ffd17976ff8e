/*
 * Starts the test environment, asks the manager user service for the user named admin, then signs
 * that user in by its ID, expecting a positive ID and a non-empty ticket.
 */
using System;
using Tellera.Manager.Service.Messages.Request;
using Tellera.Manager.Service.Services;
using Xunit;

namespace Tellera.Manager.Service.Tests
{
    public class ManagerUserServiceTests
    {
        [Fact]
        public void FirstManagerIsCreatedAndSignsIn()
        {
            TestEnvironment.Start();
            var service = new ManagerUserService();
            var user = service.GetUserID(new ManagerUserRequest { UserName = "admin", lang = "en-US" });
            // The third argument is the failure text, built from the response's errors.
            Assert.False(user.HasError, TestEnvironment.Errors(user));
            Assert.True(user.Users.UserID > 0);

            var login = service.Login(new ManagerUserRequest { UserId = user.Users.UserID, Type = 1, lang = "en-US" });
            Assert.False(string.IsNullOrEmpty(login.AuthTicket));
        }
    }
}
