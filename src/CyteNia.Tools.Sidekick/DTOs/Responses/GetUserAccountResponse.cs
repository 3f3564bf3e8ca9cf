/*
 * Nested response shapes: a user id paired with one account, and that account's id, name and list
 * of environments, each with an id and a display name.
 */
using System;
using System.Collections.Generic;

namespace CyteNia.Tools.Sidekick.DTOs.Responses
{
    public class GetUserAccountResponse
    {
        public Guid UserId { get; set; }
        public GetAccountResponse Account { get; set; }
    }

    public class GetAccountResponse
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public List<GetEnvironmentResponse> Environments { get; set; }
    }

    public class GetEnvironmentResponse
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
    }
}
