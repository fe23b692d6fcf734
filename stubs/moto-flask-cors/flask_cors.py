# Stands in for the flask-cors package (flask_cors), which moto's server imports but which is not
# installed here: CORS(app) adds the cross-origin headers flask-cors sends by default to every response.
# moto writes one fixed "request-id" into its EC2 (XML) responses where AWS gives each response its
# own id; Athena's EC2 clients key result pages by it, so each such response gets a fresh one here.
import uuid


def CORS(app, **kwargs):
    @app.after_request
    def _cors(response):
        response.headers.setdefault("Access-Control-Allow-Origin", "*")
        if not response.direct_passthrough and b"<requestId>request-id</requestId>" in response.get_data():
            response.set_data(response.get_data().replace(b"<requestId>request-id</requestId>", b"<requestId>%s</requestId>" % str(uuid.uuid4()).encode()))
        return response

    return app
