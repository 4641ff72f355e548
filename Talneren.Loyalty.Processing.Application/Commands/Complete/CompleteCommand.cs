using System;
using System.ComponentModel.DataAnnotations;
using Talneren.Common;
using Talneren.Common.CQRS;
using Swashbuckle.AspNetCore.Annotations;

namespace Talneren.Loyalty.Processing.Application.Commands.Complete
{
    // command
    public class CompleteCommand : ICommand<Result<CompleteResultDto>>
    {
        // код покупки
        [Required]
        [StringLength(50)]
        [SwaggerSchema("Уникальный идентификатор покупки")]
        public string Code { get; set; }

        // дата покупки
        [DateTimeRequired]
        [SwaggerSchema("Дата и время покупки")]
        public DateTime Date { get; set; }
    }
}
